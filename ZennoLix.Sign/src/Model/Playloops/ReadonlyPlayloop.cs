/*
 * Exposes a Playloop without its setters: Items is a read-only view of the wrapped list, and Clone
 * yields an editable deep copy.
 */
using System.Collections.ObjectModel;

namespace ZennoLix.Sign.Model.Playloops
{
  public class ReadonlyPlayloop
  {
    private Playloop _playloop;

    public ReadonlyPlayloop(Playloop playloop)
    {
      this._playloop = playloop;
    }

    public ReadOnlyCollection<Playitem> Items
    {
      get { return _playloop.Items.AsReadOnly(); }
    }

    public Playloop Clone()
    {
      return _playloop.Clone();
    }
  }
}
