/*
 * Detail panel contract: a title with a change event, content refresh and culture-change handling.
 */
using System;

namespace SignExpress.UI.Utility.OptionPanel
{
    public interface IOptionPanel_Detail
    {
        String Title { get; }
        void UpdateContent();
        void CultureChanged();
        event EventHandler TitleChanged;
    }
}
