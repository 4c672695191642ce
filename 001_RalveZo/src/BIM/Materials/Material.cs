/*
 * Appearance data mapped to lower-case JSON names: a name, a color as a list of integers, and an
 * optional texture path with its width and height.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalveZo.BIM.Materials
{
    public class Material
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "color")]
        public List<int> Color { get; set; }

        [JsonProperty(PropertyName = "texturePath")]
        public string TexturePath { get; set; }

        [JsonProperty(PropertyName = "textureWidth")]
        public double TextureWidth { get; set; }

        [JsonProperty(PropertyName = "textureHeight")]
        public double TextureHeight { get; set; }

        public override string ToString()
        {
            // For name Brick and color 200, 50, 10 this gives "Brick : [200,50,10]".
            return Name + " : [" + string.Join(",", Color) + "]";
        }
        public Material() { }
    }
}
