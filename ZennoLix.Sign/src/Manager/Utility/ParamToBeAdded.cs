/*
 * Pairs an add mode with an untyped parameter; both are fixed at construction and read back
 * through Mode and Param.
 */
namespace ZennoLix.Sign.Manager.Utility
{
    class ParamToBeAdded
    {
        private EnumAddMode _mode;
        private object _param;

        public ParamToBeAdded(EnumAddMode addmode, object param)
        {
            _mode = addmode;
            _param = param;
        }

        public EnumAddMode Mode
        {
            get { return _mode; }
        }
        public object Param
        {
            get { return _param; }
        }
    }
}
