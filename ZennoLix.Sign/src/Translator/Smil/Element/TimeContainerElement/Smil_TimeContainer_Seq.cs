using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Element.TimeContainerElement
{
    /// <summary>
    /// 表示循序(Sequence)的時間容器種類, 此時間容器的子元素會依序執行
    /// </summary>
    public class Smil_TimeContainer_Seq : Smil_TimeContainer_Base
    {
    }
}
