/*
 * Holds one scene's image bytes, content type and file name, tied to its scene through SceneId and
 * the Scene navigation.
 */
using Ixdalin.Map.Domain.Common;

namespace Ixdalin.Map.Domain.AggregatesModel.SceneAggregate
{
    /// <summary>
    /// The image of a scene.
    /// </summary>
    public class SceneImage : Entity
    {
        public byte[] Image { get; set; }

        public string ContentType { get; set; }

        public string FileName { get; set; }

        public int SceneId { get; set; }

        public Scene Scene { get; set; }
    }
}
