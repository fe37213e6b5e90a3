using System.Xml.Serialization;
using ZennoLix.Sign.Translator.Smil.Attribute;
using ZennoLix.Sign.Translator.Smil.Element.TimeContainerElement;

namespace ZennoLix.Sign.Translator.Smil.Element
{
    /// <summary>
    /// A priorityClass element; it belongs directly inside an excl. Classes added earlier rank
    /// higher. Higher says what happens to this class's playing child when a higher class starts,
    /// Lower what happens to a lower class that tries to start, Peers what happens between the
    /// children of this class.
    /// </summary>
    public class Smil_TimeContainer_PriorityClass : Smil_TimeContainer_Base
    {
        [XmlAttribute("higher")]
        public Smil_PriorityHigherType Higher { get; set; }

        [XmlAttribute("lower")]
        public Smil_PriorityLowerType Lower { get; set; }

        [XmlAttribute("peers")]
        public Smil_PriorityPeerType Peers { get; set; }

        /// <summary>
        /// The SMIL defaults: higher pause, lower defer, peers stop.
        /// </summary>
        public Smil_TimeContainer_PriorityClass()
        {
            Higher = Smil_PriorityHigherType.Pause;
            Lower = Smil_PriorityLowerType.Defer;
            Peers = Smil_PriorityPeerType.Stop;
        }

        public Smil_TimeContainer_PriorityClass(Smil_PriorityHigherType higher, Smil_PriorityLowerType lower)
            : this()
        {
            Higher = higher;
            Lower = lower;
        }

        public Smil_TimeContainer_PriorityClass(Smil_PriorityHigherType higher, Smil_PriorityLowerType lower, Smil_PriorityPeerType peers)
            : this(higher, lower)
        {
            Peers = peers;
        }

        /// <summary>
        /// The lowest class of an excl: an indefinite seq that begins at once, so the excl always
        /// has a child playing while no higher class is active. A higher class stops it.
        /// </summary>
        public static Smil_TimeContainer_PriorityClass CreateDefaultPriorityInExclElemenet()
        {
            var priority = new Smil_TimeContainer_PriorityClass() { Higher = Smil_PriorityHigherType.Stop };
            var idle = new Smil_TimeContainer_Seq() { Duration = Smil_DurationType.Indefinite };
            idle.Begin.Add(0);
            priority.Add(idle);
            return priority;
        }
    }
}
