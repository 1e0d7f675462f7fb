using Ixdalin.Map.Domain.Common;
using System.Collections.Generic;

namespace Ixdalin.Map.Domain.AggregatesModel.SceneAggregate
{
    /// <summary>
    /// A scene of the map, with its nodes, its image and its nested child scenes.
    /// </summary>
    public class Scene : Entity
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsHome { get; set; }

        public string DivisionId { get; set; }

        public Scene Parent { get; set; }

        public List<Scene> Scenes { get; set; } = new List<Scene>();

        public List<SceneNode> SceneNodes { get; set; } = new List<SceneNode>();

        public SceneImage SceneImage { get; set; }
    }
}
