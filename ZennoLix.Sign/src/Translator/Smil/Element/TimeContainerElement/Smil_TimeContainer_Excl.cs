using ZennoLix.Sign.Translator.Smil.Attribute;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Element.TimeContainerElement
{
    /// <summary>
    /// 排斥獨占時間容器, 這個時間容器裡面的內容都不會互相衝突。
    /// </summary>
    public class Smil_TimeContainer_Excl : Smil_TimeContainer_Base
    {
    }
}
