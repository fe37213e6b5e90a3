/*
 * Standalone entry point that shows a MAPI mail dialog with one recipient and one attachment.
 */
using System;

namespace ZennoLix.Sign.Utility
{
	public class TestMapiMessageClass
	{
		static void Main(string[] args)
		{
			MapiMailMessage m = new MapiMailMessage("Test Message","Test Body");
			m.Recipients.Add("Test@Test.com");
			m.Files.Add(@"C:\del.txt");
			m.ShowDialog();
			Console.ReadLine();
		}
	}
}
