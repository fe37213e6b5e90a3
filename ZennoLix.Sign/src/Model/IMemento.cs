namespace ZennoLix.Sign.Model
{
   /// <summary>
   /// A saved state of a T. Restore puts the state back into target and returns the state target
   /// had just before, so the result can undo the restore.
   /// </summary>
   public interface IMemento<T>
   {
      IMemento<T> Restore(T target);
   }
}
