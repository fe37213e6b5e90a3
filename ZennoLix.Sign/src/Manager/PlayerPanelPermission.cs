namespace ZennoLix.Sign.Manager
{
}
