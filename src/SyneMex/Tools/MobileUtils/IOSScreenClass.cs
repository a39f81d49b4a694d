/*
 * Builds a safe-area rectangle whose shown fallback is the whole screen with its origin at zero.
 */
using UnityEngine;

namespace SyneMex.Tools.MobileUtils
{
    public class IOSScreenClass
    {
        private float _xOffset;
        private float _yOffset;
        private float _width;
        private float _height;

        public Rect SafeArea {
            get {
                // A width below 1 counts as unset, so every such read refills all four fields from
                // the current Screen size.
                if (_width < 1) {
                    _xOffset = 0;
                    _yOffset = 0;
                    _width = Screen.width;
                    _height = Screen.height;
                }

                return new Rect(_xOffset, _yOffset, _width, _height);
            }
        }
    }
}
