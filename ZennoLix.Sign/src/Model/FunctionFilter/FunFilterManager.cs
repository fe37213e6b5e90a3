/*
 * Loads function filter definitions from Defaults/ModelSelectFuncFilter.xml beside the executing
 * assembly into a static dictionary keyed by each entry's Type attribute. A missing file,
 * unreadable XML, absent funcFilter root or failed deserialization leaves the dictionary unchanged
 * and raises no error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;

namespace ZennoLix.Sign.Model.FunctionFilter
{
  public static class FunFilterManager
  {
    private static Dictionary<string, FuncFilterEntity> _funcFilters = new Dictionary<string, FuncFilterEntity>();

    public static IEnumerable<FuncFilterEntity> FuncFilters
    {
      // Returns a snapshot array that later Load calls do not alter.
      get { return _funcFilters.Values.ToArray(); }
    }

    public static void Load()
    {
      var doc = new XmlDocument();
      try
      {
        UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
        string localConfigPath = Path.Combine(Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path)), "Defaults", "ModelSelectFuncFilter.xml");
        if (!File.Exists(localConfigPath))
          return;

        doc.Load(localConfigPath);
      }
      catch (Exception)
      {
        return;
      }

      var remoteProfileNode = doc.SelectSingleNode("funcFilter");
      if (remoteProfileNode == null)
        return;

      try
      {
        var serializer = new XmlSerializer(typeof(FuncFilterPool));
        var reader = XmlReader.Create(new StringReader(remoteProfileNode.OuterXml));
        var configinfo = (FuncFilterPool)serializer.Deserialize(reader);
        reader.Close();

        foreach (var item in configinfo.FuncFilters)
          _funcFilters[item.FuncType] = item;
      }
      catch (Exception)
      {
      }
    }
  }
}
