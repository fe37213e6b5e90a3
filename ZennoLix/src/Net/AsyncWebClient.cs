/*
 * Parameterless callback that returns bool; IDeviceDriver.Upload takes one as its isAbort
 * argument.
 */
namespace ZennoLix.Net
{
    public delegate bool CheckAbortDelegate();
}
