/*
 * Payload for a GoToPage command: the target page plus an untyped parameters object.
 */
using System;

using System.Windows;
using System.Windows.Controls;

using System.Windows.Media.Animation;

namespace SignExpress
{
    public struct GoToPageCommandParams
    {
        public enumPage page;
        public Object parameters;
    }
}
