/*
 * Each member after None is a distinct single bit, so members can be combined with bitwise OR;
 * None is zero and sets no bit.
 */
namespace ZennoLix.Panda
{
    public enum ChannelBeginType
    {
		None	= 0,
		GPI0	= 1 << 0,
		GPI1	= 1 << 1,
		GPI2	= 1 << 2,
		GPI3	= 1 << 3,
		GPI4	= 1 << 4,
		GPI6	= 1 << 5,
		GPI5	= 1 << 6,
		GPI7	= 1 << 7,
		GPI8	= 1 << 8,
		GPI9	= 1 << 9,
		GPI10	= 1 << 10,
		GPI11	= 1 << 11,
		A		= 1 << 12,
		B		= 1 << 13,
		C		= 1 << 14,
		D		= 1 << 15,
		E		= 1 << 16,
		F		= 1 << 17,
		Audience= 1 << 18,
    }
}
