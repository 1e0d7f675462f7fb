using Ixdalin.Map.Domain.Common;
using System.Collections.Generic;
using System.Text.Json;

namespace Ixdalin.Map.Domain.AggregatesModel.SceneAggregate
{
    /// <summary>
    /// A module's node placed in a scene; its properties are stored as JSON in _Properties.
    /// </summary>
    public class SceneNode : Entity
    {
        public string ModuleNodeId { get; set; }

        public string ModuleId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int SceneId { get; set; }

        public Scene Scene { get; set; }

        public string _Properties { get; set; }

        public Dictionary<string, string> Properties
        {
            get => _Properties == null ? null : JsonSerializer.Deserialize<Dictionary<string, string>>(_Properties);
            set => _Properties = value == null ? null : JsonSerializer.Serialize(value);
        }
    }
}
