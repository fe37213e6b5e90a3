/*
 * Keeps a list of observers in attach order with no duplicates, and Notify calls Update on each
 * one with this subject and the given parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZennoLix.Sign.Model
{
   public abstract class Subject
   {
      public IEnumerable<Observer> Observers { get { return _observers; } }
      public virtual void Attach(Observer o)
      {
         if (!_observers.Contains(o)) _observers.Add(o);
      }
      public virtual void Detach(Observer o) { _observers.Remove(o); }

      public virtual void Notify(Object param)
      {
         // Attaching or detaching from inside Update while this loop runs makes the list
         // enumerator throw.
         foreach (Observer obs in _observers)
            obs.Update(this, param);
      }

      protected Subject() { }

      private List<Observer> _observers = new List<Observer>();
   }
}
