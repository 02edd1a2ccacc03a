/*
 * Holds a rectangular profile's four corner vertices together with its height and width.
 */
using Tekla.Common.Geometry;

namespace QuavoVan.Common.ProfileEditing
{
    public class RectangleProfileInfo
    {
        private Vector3[] vertices = new Vector3[4];

        public Vector3[] Vertices
        {
            get
            {
                return vertices;
            }
            set
            {
                // An array of any length other than four is ignored, keeping the previous
                // vertices.
                if (value.Length == 4)
                {
                    vertices = value;
                }
            }
        }

        public double Height { get; set; }

        public double Width { get; set; }
    }
}
