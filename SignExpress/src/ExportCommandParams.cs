/*
 * Carries an ExportMode together with an untyped parameters object.
 */
using ZennoLix.Sign.Synchronizer;

namespace SignExpress {
    public class ExportCommandParams {
        public ExportMode mode;

        public object parameters;

    }
}
