// Stand-in for Unity's rendering assets and renderers: Texture, Texture2D, RenderTexture, Sprite, Shader,
// Material, Renderer, LineRenderer, SpriteRenderer, ParticleSystem. Art is a blank placeholder: only sizes,
// colours and positions are kept.
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite();
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader in this stub, unlike Unity, which returns null when no
        /// shader of that name is found.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    /// <summary>Nothing is rendered, so texture offsets and scales only matter to a renderer and are not kept.</summary>
    public class Material : Object
    {
        /// <summary>
        /// The shader argument is ignored in this stub, unlike Unity, where the material keeps it
        /// as its shader.
        /// </summary>
        public Material(Shader shader)
        {
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
        }

        public void SetTextureScale(string name, Vector2 value)
        {
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[2];
        public Color startColor = Color.white;
        public Color endColor = Color.white;

        public int positionCount
        {
            get { return positions.Length; }
            set
            {
                Vector3[] resized = new Vector3[Mathf.Max(0, value)];
                System.Array.Copy(positions, resized, Mathf.Min(positions.Length, resized.Length));
                positions = resized;
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return positions[index];
        }

        public void SetPositions(Vector3[] newPositions)
        {
            System.Array.Copy(newPositions, positions, Mathf.Min(positions.Length, newPositions.Length));
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    /// <summary>No particles are simulated.</summary>
    public class ParticleSystem : Component
    {
        public void Play()
        {
        }

        public void Clear()
        {
        }
    }
}
