/*
 * Unity property attribute that holds the name of the Image field whose material the marked field
 * refers to.
 */
using UnityEngine;

namespace CYNOVIA.Utils
{
    public class ImageMaterialPropertyAttribute : PropertyAttribute
    {
        public string ImageVariableName;
        public ImageMaterialPropertyAttribute(string a_variableName)
        {
            ImageVariableName = a_variableName;
        }
    }
}
