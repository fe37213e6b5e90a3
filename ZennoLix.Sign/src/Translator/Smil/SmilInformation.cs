using ZennoLix.Sign.Translator.Smil.Attribute;
using ZennoLix.Sign.Translator.Smil.Element;
using ZennoLix.Sign.Translator.Smil.Element.TimeContainerElement;

namespace ZennoLix.Sign.Translator.Smil
{
    /// <summary>
    /// The document a playlist translator fills, and the containers of its body. Root is what is
    /// serialized to index.smil. The body is one par (ParRoot) that holds, in this order:
    /// the GPIO key seqs (Definition_GPIO), the audience excl (Definition_Audience), the light-off
    /// trigger (Trigger_LightOff), the prefetch loop (Prefetch, refetched every 300 s), the
    /// lightbar seq (LED_Playlist), and a seq with the excl of the time slot priority classes
    /// (ExclRoot). The translator adds each time slot's wallclock seq to ParRoot after these.
    /// </summary>
    public class SmilInformation
    {
        private const int PREFETCH_CYCLE_SEC = 300;

        public Smil_Document Root { get; } = new Smil_Document();

        public Smil_TimeContainer_Par ParRoot
        {
            get { return Root.Body.Par; }
        }

        public Smil_TimeContainer_Excl ExclRoot { get; } = new Smil_TimeContainer_Excl() { RepeatCount = Smil_RepeatCountType.Indefinite };

        public Smil_TimeContainer_Seq Prefetch { get; } = new Smil_TimeContainer_Seq();

        public Smil_TimeContainer_Seq Trigger_LightOff { get; } = new Smil_TimeContainer_Seq();

        public Smil_TimeContainer_Excl Definition_Audience { get; } = new Smil_TimeContainer_Excl()
        {
            Restart = Smil_RestartType.WhenNotActive,
            RepeatCount = Smil_RepeatCountType.Indefinite
        };

        public Smil_TimeContainer_Par Definition_GPIO { get; } = new Smil_TimeContainer_Par() { Duration = Smil_DurationType.Indefinite };

        public Smil_TimeContainer_Seq LED_Playlist { get; } = new Smil_TimeContainer_Seq();

        /// <summary>
        /// The number of media entries added so far; raise it after using MediaID and MediaUsageID
        /// for one media file.
        /// </summary>
        public int MediaCount { get; set; }

        /// <summary>
        /// The state data name of the current media file: url1, url2, ...
        /// </summary>
        public string MediaID
        {
            get { return string.Format("url{0}", MediaCount + 1); }
        }

        /// <summary>
        /// MediaID as a media element's src refers to it, e.g. "{url1}".
        /// </summary>
        public string MediaUsageID
        {
            get { return "{" + MediaID + "}"; }
        }

        public SmilInformation()
        {
            ParRoot.Add(Definition_GPIO);
            ParRoot.Add(Definition_Audience);
            ParRoot.Add(Trigger_LightOff);

            var prefetchLoop = new Smil_TimeContainer_Par() { RepeatCount = Smil_RepeatCountType.Indefinite };
            var prefetchCycle = new Smil_TimeContainer_Seq() { Duration = PREFETCH_CYCLE_SEC };
            prefetchCycle.Begin.Add(0);
            prefetchLoop.Add(prefetchCycle);
            Prefetch.Begin.Add(0);
            prefetchLoop.Add(Prefetch);
            ParRoot.Add(prefetchLoop);

            ParRoot.Add(LED_Playlist);

            var schedule = new Smil_TimeContainer_Seq();
            schedule.Begin.Add(0);
            schedule.Add(ExclRoot);
            ParRoot.Add(schedule);
        }
    }
}
