/*
 * Holds the settings of an SVG set element: the single to value plus the target, attribute and
 * timing groups from AnimationCommonAttributes. Only those three groups are exposed and created;
 * the base class's value and addition fields are never assigned here and stay null.
 */
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    public class SetAttributes : AnimationCommonAttributes, ICoreAttribute, IConditionalAttribute,
        IAnimationAttributes, IAnimationAttributeAttributes, IAnimationTimingAttributes
    {
        #region to

        /// <summary>
        /// A set animation jumps to this one raw value; it is kept as a string with no from or by
        /// counterpart.
        /// </summary>
        private string to;

        public string To
        {
            get { return to; }
            set { to = value; }
        }

        #endregion

        #region IAnimationAttributeAttributes Member

        public AnimationAttributeAttributes AnimationAttribute
        {
            get { return animationAttribute; }
            set { animationAttribute = value; }
        }

        #endregion

        #region IAnimationAttributes Member

        public AnimationAttributes Animation
        {
            get { return animation; }
            set { animation = value; }
        }

        #endregion

        #region IAnimationTimingAttributes Member

        public AnimationTimingAttributes AnimationTiming
        {
            get { return animationTiming; }
            set { animationTiming = value; }
        }

        #endregion

        #region constructor

        /// <summary>
        /// Creates only the three groups this class exposes.
        /// </summary>
        public SetAttributes()
        {
            animation = new AnimationAttributes();
            animationAttribute = new AnimationAttributeAttributes();
            animationTiming = new AnimationTimingAttributes();
        }

        #endregion
    }
}
