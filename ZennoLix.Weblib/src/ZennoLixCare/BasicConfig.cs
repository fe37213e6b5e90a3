/*
 * Holds one name and value pair of strings, with no behavior.
 */
using Newtonsoft.Json;

namespace ZennoLix.Weblib.ZennoLixCare
{
    class BasicConfig
    {
        public string name { get; set; }
        public string value { get; set; }
    }
}
