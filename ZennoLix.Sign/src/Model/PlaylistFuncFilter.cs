using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ZennoLix.Sign.Model.FunctionFilter;

namespace ZennoLix.Sign.Model
{
   /// <summary>
   /// Light bar support of a player model (Lightbar element of a Func entry).
   /// </summary>
   public class LightbarFunc
   {
      [XmlAttribute("enabled")]
      public bool Enabled { get; set; }

      [XmlAttribute("colorCategory")]
      public string ColorCategory { get; set; }

      public LightbarFunc()
      {
         ColorCategory = string.Empty;
      }
   }

   /// <summary>
   /// The player-model function filter a playlist was created for. It names a Func entry of
   /// Defaults/ModelSelectFuncFilter.xml (loaded by FunFilterManager); a playlist without a filter,
   /// or whose entry is not in the file, has no restriction except the light bar, which only the
   /// models that list it support.
   /// </summary>
   public class PlaylistFuncFilter
   {
      public static readonly PlaylistFuncFilter NoFuncFilter = new PlaylistFuncFilter(string.Empty);

      private readonly FuncFilterEntity _entity;
      private readonly string _type;

      public PlaylistFuncFilter(string funcType)
      {
         _type = funcType ?? string.Empty;
         _entity = string.IsNullOrEmpty(_type) ? null : FunFilterManager.FuncFilters.FirstOrDefault(f => f.FuncType == _type);
      }

      /// <summary>
      /// The Func type as written to config.xml (FuncFilter); empty for no filter.
      /// </summary>
      public string FuncFilterType { get { return _type; } }

      public bool IsNoFilter { get { return _entity == null; } }

      public string FuncFilterTitle { get { return _entity != null ? _entity.Title : string.Empty; } }

      public bool Support_AVIn { get { return _entity == null || _entity.Support_AVIn; } }
      public bool Support_IPTV { get { return _entity == null || _entity.Support_IPTV; } }
      public bool Support_RS232 { get { return _entity == null || _entity.Support_RS232; } }
      public bool Support_4kVideo { get { return _entity == null || _entity.Support_4kVideo; } }
      public bool Support_SyncPlayback { get { return _entity == null || _entity.Support_SyncPlayback; } }

      public LightbarFunc Support_Lightbar
      {
         get { return (_entity != null && _entity.Support_Lightbar != null) ? _entity.Support_Lightbar : new LightbarFunc(); }
      }

      /// <summary>
      /// The largest layout the models take; an unlimited layout when there is no filter.
      /// </summary>
      public Layout Support_Layout
      {
         get { return (_entity != null && _entity.Support_Layout != null) ? _entity.Support_Layout : new Layout(); }
      }

      public List<FuncFilterModelEntity> SupportModelNames
      {
         get { return (_entity != null && _entity.Support_Models != null) ? _entity.Support_Models.ToList() : new List<FuncFilterModelEntity>(); }
      }
   }
}
