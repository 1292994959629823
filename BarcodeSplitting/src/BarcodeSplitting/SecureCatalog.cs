using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using NLog;

namespace BarcodeSplitting
{
    /// <summary>
    /// A MEF catalog of the plug-in assemblies (*.dll) in a folder. An assembly that cannot be
    /// loaded or whose types cannot be read is left out and logged; a missing folder gives an
    /// empty catalog.
    /// </summary>
    internal class SecureCatalog : ComposablePartCatalog
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly AggregateCatalog _catalog = new AggregateCatalog();

        public SecureCatalog(string folderPath)
        {
            if (string.IsNullOrEmpty(folderPath) || !Directory.Exists(folderPath))
            {
                Logger.Debug("Plug-in folder '" + folderPath + "' does not exist: no plug-ins.");
                return;
            }
            foreach (string assemblyPath in Directory.GetFiles(folderPath, "*.dll").OrderBy(path => path, StringComparer.Ordinal))
            {
                AssemblyCatalog assemblyCatalog = null;
                try
                {
                    assemblyCatalog = new AssemblyCatalog(assemblyPath);
                    // Reading the parts here makes a type load failure show now, for this
                    // assembly only, instead of during composition.
                    int parts = assemblyCatalog.Parts.Count();
                    _catalog.Catalogs.Add(assemblyCatalog);
                    Logger.Debug("Plug-in assembly '" + assemblyPath + "' loaded with " + parts + " parts.");
                }
                catch (Exception ex)
                {
                    Logger.Warn("Plug-in assembly '" + assemblyPath + "' skipped: " + ex.Message);
                    if (assemblyCatalog != null)
                        assemblyCatalog.Dispose();
                }
            }
        }

        public override IQueryable<ComposablePartDefinition> Parts
        {
            get { return _catalog.Parts; }
        }

        public override IEnumerable<Tuple<ComposablePartDefinition, ExportDefinition>> GetExports(ImportDefinition definition)
        {
            return _catalog.GetExports(definition);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _catalog.Dispose();
            base.Dispose(disposing);
        }
    }
}
