/*
 * Toolbar contract: react to a culture change and expose a settable information text.
 */
using System;

namespace SignExpress.UI.Toolbar
{
    public interface IToolbar
    {
        void CultureChanged();

        String Information { get; set; }
    }
}
