/*
 * Holds the settings of an SVG animateTransform element as plain data, split into groups: target
 * reference, targeted attribute, timing, values and additive behaviour. Each group is its own
 * class. The abstract AnimationCommonAttributes keeps one protected field per group, and
 * AnimateTransformAttributes exposes those fields as properties. Its constructor creates every
 * group, so all five start non-null. Nothing here parses or validates: from, to, values and
 * keyTimes stay raw strings, and timing entries are ISvgOffsetValue objects that whatever reads
 * these holders must interpret.
 */
using System;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    /// <summary>
    /// Wraps all five animation groups plus the transform type; the group objects themselves live
    /// in the protected fields of AnimationCommonAttributes, and these properties only forward to
    /// them.
    /// </summary>
    public class AnimateTransformAttributes : AnimationCommonAttributes, ICoreAttribute, IConditionalAttribute,
        IAnimationAttributes, IAnimationAttributeAttributes, IAnimationTimingAttributes, IAnimationValueAttributes, IAnimationAdditionAttributes
    {
        #region type

        /// <summary>
        /// Chooses which transform the animation drives; the constructor starts it at Translate.
        /// </summary>
        private TypeType type;

        public TypeType Type
        {
            get { return type; }
            set { type = value; }
        }

        #endregion

        #region IAnimationAttributes Member

        /// <summary>
        /// The setters accept null, which replaces the instance the constructor created, so readers
        /// cannot assume a group is always present after construction.
        /// </summary>
        public AnimationAttributes Animation
        {
            get { return animation; }
            set { animation = value; }
        }

        public AnimationAttributeAttributes AnimationAttribute
        {
            get { return animationAttribute; }
            set { animationAttribute = value; }
        }

        #endregion

        #region IAnimationTimingAttributes Member

        public AnimationTimingAttributes AnimationTiming
        {
            get { return animationTiming; }
            set { animationTiming = value; }
        }

        #endregion

        #region IAnimationValueAttributes Member

        public AnimationValueAttributes AnimationValue
        {
            get { return animationValue; }
            set { animationValue = value; }
        }

        #endregion

        #region IAnimationAdditionAttributes Member

        public AnimationAdditionAttributes AnimationAddition
        {
            get { return animationAddition; }
            set { animationAddition = value; }
        }

        #endregion

        #region constructor

        /// <summary>
        /// Every group is allocated here because the base class leaves its fields null; a derived
        /// holder that skips one leaves that group null.
        /// </summary>
        public AnimateTransformAttributes()
        {
            type = TypeType.Translate;
            animation = new AnimationAttributes();
            animationAttribute = new AnimationAttributeAttributes();
            animationTiming = new AnimationTimingAttributes();
            animationValue = new AnimationValueAttributes();
            animationAddition = new AnimationAdditionAttributes();
        }

        #endregion
    }


    #region AnimationAddition

    /// <summary>
    /// Additive and accumulate behaviour of an animation.
    /// </summary>
    public class AnimationAdditionAttributes
    {
        #region Additive

        /// <summary>
        /// No initializer, so it starts at the first member of AdditiveType, unlike Accumulate,
        /// which is set explicitly.
        /// </summary>
        private AdditiveType additive;

        public AdditiveType Additive
        {
            get { return additive; }
            set { additive = value; }
        }

        #endregion

        #region Accumulate

        public AccumulateType Accumulate
        {
            get { return accumulate; }
            set { accumulate = value; }
        }

        #endregion

        /// <summary>
        /// Declared after its property but initialized before any constructor body runs, so
        /// Accumulate reads None on a new instance.
        /// </summary>
        private AccumulateType accumulate = AccumulateType.None;
    }

    #endregion

    #region AnimationAttribute

    /// <summary>
    /// Names the attribute being animated and says how that name is to be resolved.
    /// </summary>
    public class AnimationAttributeAttributes
    {
        #region AttributeName

        private string attributeName;

        public string AttributeName
        {
            get { return attributeName; }
            set { attributeName = value; }
        }

        #endregion

        #region AttributeType

        /// <summary>
        /// Starts at Auto; the name in attributeName has no default and stays null until it is
        /// assigned.
        /// </summary>
        private AttributeTypeType attributeType = AttributeTypeType.Auto;

        public AttributeTypeType AttributeType
        {
            get { return attributeType; }
            set { attributeType = value; }
        }

        #endregion
    }

    #endregion

    #region Animation

    /// <summary>
    /// Reference to the element the animation targets, kept as the unresolved href string.
    /// </summary>
    public class AnimationAttributes
    {
        #region href

        private string href;

        public string Href
        {
            get { return href; }
            set { href = value; }
        }

        #endregion
    }

    #endregion

    #region AnimationCommon

    /// <summary>
    /// Shared storage for the animation groups; derived classes choose which groups to expose and
    /// create, so any field a subclass does not set in its constructor stays null.
    /// </summary>
    public abstract class AnimationCommonAttributes : CommonAttributes
    {
        #region Animation

        protected AnimationAttributes animation;

        #endregion

        #region AnimationAttribute

        protected AnimationAttributeAttributes animationAttribute;

        #endregion

        #region AnimationTiming

        protected AnimationTimingAttributes animationTiming;

        #endregion

        #region AnimationValue

        protected AnimationValueAttributes animationValue;

        #endregion

        #region AnimationAddition

        protected AnimationAdditionAttributes animationAddition;

        #endregion
    }

    #endregion

    #region AnimationTiming

    /// <summary>
    /// A value type stored through the ISvgOffsetValue interface, so assigning it to such a field
    /// boxes a copy; later changes to the original variable do not reach the stored value, while
    /// changes made through the interface reference do.
    /// </summary>
    public struct OffsetValue : ISvgOffsetValue
    {
        #region offset

        /// <summary>
        /// Time offset for this timing value; MainTarget, SubTarget and Type carry the other parts
        /// of a timing entry and are not checked against one another here.
        /// </summary>
        private TimeSpan offset;

        public TimeSpan Offset
        {
            get { return offset; }
            set { offset = value; }
        }

        #endregion

        #region MainTarget

        private string mainTarget;

        public string MainTarget
        {
            get { return mainTarget; }
            set { mainTarget = value; }
        }

        #endregion

        #region SubTarget

        private string subTarget;

        public string SubTarget
        {
            get { return subTarget; }
            set { subTarget = value; }
        }

        #endregion

        #region type

        private SvgOffsetValueType type;

        public SvgOffsetValueType Type
        {
            get { return type; }
            set { type = value; }
        }

        #endregion
    }

    /// <summary>
    /// Timing settings of an animation; every member starts null or at its enum default until a
    /// reader assigns it.
    /// </summary>
    public class AnimationTimingAttributes
    {
        #region begin

        /// <summary>
        /// An array because begin can list several timing entries; null means none were given.
        /// </summary>
        private ISvgOffsetValue[] begin;

        public ISvgOffsetValue[] Begin
        {
            get { return begin; }
            set { begin = value; }
        }

        #endregion

        #region dur

        /// <summary>
        /// A single duration entry, unlike begin and end, which are lists.
        /// </summary>
        private ISvgOffsetValue dur;

        public ISvgOffsetValue Dur
        {
            get { return dur; }
            set { dur = value; }
        }

        #endregion

        #region end

        /// <summary>
        /// List of end timing entries, null when none were given, in the same form as Begin.
        /// </summary>
        private ISvgOffsetValue[] end;

        public ISvgOffsetValue[] End
        {
            get { return end; }
            set { end = value; }
        }

        #endregion

        #region min

        private ISvgOffsetValue min;

        public ISvgOffsetValue Min
        {
            get { return min; }
            set { min = value; }
        }

        #endregion

        #region max

        private ISvgOffsetValue max;

        public ISvgOffsetValue Max
        {
            get { return max; }
            set { max = value; }
        }

        #endregion

        #region Restart

        private RestartType restart;

        public RestartType Restart
        {
            get { return restart; }
            set { restart = value; }
        }

        #endregion

        #region repeatCount

        /// <summary>
        /// Held as an ISvgOffsetValue rather than a number, so a repeat count uses the same value
        /// type as the timing entries.
        /// </summary>
        private ISvgOffsetValue repeatCount;

        public ISvgOffsetValue RepeatCount
        {
            get { return repeatCount; }
            set { repeatCount = value; }
        }

        #endregion

        #region fill

        private FillType fill;

        public FillType Fill
        {
            get { return fill; }
            set { fill = value; }
        }

        #endregion
    }

    #endregion

    #region AnimationValue

    /// <summary>
    /// The values an animation moves through and how it interpolates between them, all kept as
    /// unparsed strings.
    /// </summary>
    public class AnimationValueAttributes
    {
        #region CalcMode

        /// <summary>
        /// Interpolation mode, initialized to Linear; other modes must be assigned explicitly.
        /// </summary>
        private CalcModeType calcMode = CalcModeType.Linear;

        public CalcModeType CalcMode
        {
            get { return calcMode; }
            set { calcMode = value; }
        }

        #endregion

        #region values

        /// <summary>
        /// Each entry of values, keyTimes and keySplines is a separate raw string; nothing here
        /// checks that the three arrays have matching lengths.
        /// </summary>
        private string[] values;

        public string[] Values
        {
            get { return values; }
            set { values = value; }
        }

        #endregion

        #region keyTimes

        private string[] keyTimes;

        public string[] KeyTimes
        {
            get { return keyTimes; }
            set { keyTimes = value; }
        }

        #endregion

        #region keySplines

        private string[] keySplines;

        public string[] KeySplines
        {
            get { return keySplines; }
            set { keySplines = value; }
        }

        #endregion

        #region from

        /// <summary>
        /// from, to and by stay null unless assigned, and null is how an unused one reads.
        /// </summary>
        private string from;

        public string From
        {
            get { return from; }
            set { from = value; }
        }

        #endregion

        #region to

        private string to;

        public string To
        {
            get { return to; }
            set { to = value; }
        }

        #endregion

        #region by

        private string by;

        public string By
        {
            get { return by; }
            set { by = value; }
        }

        #endregion
    }

    #endregion
}
