// Stand-in for the outside library's feature switches, read from a text file of "Feature=value" lines.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SoldeNiaTools.Enums;

namespace SoldeNiaTools.Settings
{
    public class FeatureToggler
    {
        private readonly Dictionary<string, string> features = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly DeploymentEnvironments environment;

        /// <summary>Reads the file once; a missing file turns every feature off. Lines starting with # are skipped.</summary>
        public FeatureToggler(FileInfo file, DeploymentEnvironments environment)
        {
            this.environment = environment;
            if (file == null || !file.Exists) return;
            foreach (var line in File.ReadAllLines(file.FullName)) {
                var at = line.IndexOf('=');
                if (at <= 0 || line.TrimStart().StartsWith("#", StringComparison.Ordinal)) continue;
                features[line.Substring(0, at).Trim()] = line.Substring(at + 1).Trim();
            }
        }

        /// <summary>On when the feature's value is "true", or a comma-separated list naming the current environment.</summary>
        public bool IsFeatureOn(string feature)
        {
            if (feature == null || !features.TryGetValue(feature, out var value)) return false;
            if (bool.TryParse(value, out var on)) return on;
            return value.Split(',').Any(e => string.Equals(e.Trim(), environment.ToString(), StringComparison.OrdinalIgnoreCase));
        }
    }
}
