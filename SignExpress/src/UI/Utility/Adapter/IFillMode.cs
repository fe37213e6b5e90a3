/*
 * Adapter contract exposing a readable and writable FillMode string.
 */
using System;
using ZennoLix.Sign.Model;

namespace SignExpress.UI.Utility.Adapter
{
	internal interface IFillMode
	{
		String FillMode { get; set; }
	}
}
