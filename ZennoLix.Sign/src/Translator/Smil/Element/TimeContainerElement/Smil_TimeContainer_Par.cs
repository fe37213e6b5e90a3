using ZennoLix.Sign.Translator.Smil.Attribute;

namespace ZennoLix.Sign.Translator.Smil.Element.TimeContainerElement
{
    /// <summary>
    /// 表示平行(Parallel)的時間容器種類, 此時間容器的子元素都會同時被開始執行
    /// </summary>
    public class Smil_TimeContainer_Par : Smil_TimeContainer_Base
    {
    }
}
