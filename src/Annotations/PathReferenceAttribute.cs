using System;

namespace CALRIRIX.Business.Annotations
{
    /// <summary>
    /// Marks a parameter or member whose string value is a path to a file or folder. Not sealed:
    /// the view attributes beside it derive from it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class PathReferenceAttribute : Attribute
    {
        public PathReferenceAttribute()
        {
        }

        /// <summary>
        /// The path is relative to <paramref name="basePath"/>.
        /// </summary>
        public PathReferenceAttribute([PathReference] string basePath)
        {
            BasePath = basePath;
        }

        public string BasePath { get; private set; }
    }
}
