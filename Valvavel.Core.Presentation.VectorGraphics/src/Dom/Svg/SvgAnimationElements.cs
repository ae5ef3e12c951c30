using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Smil;

namespace Valvavel.Core.Presentation.VectorGraphics.Dom
{
    /// <summary>An element whose attributes can be read by name.</summary>
    public interface IXmlElement
    {
        string GetAttribute(string name);
    }
}

namespace Valvavel.Core.Presentation.VectorGraphics.Dom.Svg
{
    public enum CalcModeType { Discrete, Linear, Paced, Spline }
    public enum FillType { Remove, Freeze }
    public enum RestartType { Always, WhenNotActive, Never }
    public enum AdditiveType { Replace, Sum }
    public enum AccumulateType { None, Sum }
    public enum AttributeTypeType { Css, Xml, Auto }
    public enum TypeType { Translate, Scale, Rotate, SkewX, SkewY }
    public enum SvgOffsetValueType { Offset, SyncBase, Event, Repeat, AccessKey, WallClock, Indefinite }
    public enum RotateType { Angle, Auto, AutoReverse }

    /// <summary>A SMIL time value: an offset, or (for a begin or end) a reference to something else.</summary>
    public interface ISvgOffsetValue
    {
        TimeSpan Offset { get; set; }
        string MainTarget { get; set; }
        string SubTarget { get; set; }
        SvgOffsetValueType Type { get; set; }
    }

    /// <summary>rotate of animateMotion: auto, auto-reverse or an angle.</summary>
    [Serializable]
    public class SvgRotateValue
    {
        private readonly RotateType _type;
        private readonly double _value;

        public SvgRotateValue(string value)
        {
            value = (value ?? string.Empty).Trim();
            // Values are compared as written, so "Auto" is taken as an angle.
            if (value == "auto") _type = RotateType.Auto;
            else if (value == "auto-reverse") _type = RotateType.AutoReverse;
            else
            {
                _type = RotateType.Angle;
                // Text that is not a number gives an angle of 0.
                double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _value);
            }
        }

        public RotateType Type { get { return _type; } }
        public double Value { get { return _value; } }
    }

    public interface ISvgAnimationElement
    {
        ISvgElement TargetElement { get; }
    }

    /// <summary>
    /// Base of animate, set, animateColor, animateTransform and animateMotion: the element it
    /// animates (xlink:href, else the parent) and its timing.
    /// </summary>
    public class SvgAnimationElement : SvgElement, ISvgAnimationElement
    {
        private SvgTimeControl _timeControl;

        public SvgAnimationElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }

        public ISvgElement TargetElement
        {
            get
            {
                string href = GetAttribute("xlink:href");
                // With no xlink:href or no owner document, the parent is the target. A parent that
                // is not an ISvgElement gives null.
                if (!string.IsNullOrEmpty(href) && OwnerDocument != null)
                {
                    return OwnerDocument.GetNodeByUri(href) as ISvgElement;
                }
                return ParentNode as ISvgElement;
            }
        }

        public ITimeControl TimeControl
        {
            // This is built on first use and reads the timing attributes then. Later attribute
            // changes are seen only after Initialize runs again.
            get { return _timeControl ?? (_timeControl = new SvgTimeControl(this)); }
        }
    }

    public class SvgAnimateElement : SvgAnimationElement
    {
        public SvgAnimateElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public class SvgSetElement : SvgAnimationElement
    {
        public SvgSetElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public class SvgAnimateColorElement : SvgAnimationElement
    {
        public SvgAnimateColorElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public class SvgAnimateTransformElement : SvgAnimationElement
    {
        public SvgAnimateTransformElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public class SvgAnimateMotionElement : SvgAnimationElement
    {
        public SvgAnimateMotionElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }
    }

    public class SvgMPathElement : SvgElement, ISvgURIReference
    {
        public SvgMPathElement(string prefix, string localname, string ns, SvgDocument doc) : base(prefix, localname, ns, doc) { }

        public ISvgAnimatedString Href
        {
            get { return new SvgAnimatedString(this, "href", SvgDocument.XLinkNamespace); }
        }
    }

    [Serializable]
    internal struct SmilOffsetValue : ISvgOffsetValue
    {
        public TimeSpan Offset { get; set; }
        public string MainTarget { get; set; }
        public string SubTarget { get; set; }
        public SvgOffsetValueType Type { get; set; }
    }

    /// <summary>Parses SMIL clock values ("2s", "500ms", "1.5min", "0:01:02.5", "indefinite").</summary>
    internal static class SmilClock
    {
        /// <summary>
        /// The value is an unsigned number with an optional unit, and a bare number means seconds.
        /// No exponent is accepted.
        /// </summary>
        private static readonly Regex _timecount = new Regex(@"^([0-9]*\.?[0-9]+)(h|min|s|ms)?$", RegexOptions.Compiled);

        public static ISvgOffsetValue Parse(string value)
        {
            SmilOffsetValue result = new SmilOffsetValue();
            value = (value ?? string.Empty).Trim();
            // An empty value is read as indefinite.
            if (value.Length == 0 || value == "indefinite")
            {
                result.Type = SvgOffsetValueType.Indefinite;
                return result;
            }
            double sign = 1;
            // The sign is taken off before matching and applied to the result: "-500ms" gives -0.5
            // s.
            if (value.StartsWith("+") || value.StartsWith("-"))
            {
                sign = value[0] == '-' ? -1 : 1;
                value = value.Substring(1).Trim();
            }
            Match m = _timecount.Match(value);
            if (m.Success)
            {
                double number = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                // For example, "1.5min" gives 90 s and "2h" gives 7200 s.
                switch (m.Groups[2].Value)
                {
                    case "h": number *= 3600; break;
                    case "min": number *= 60; break;
                    case "ms": number /= 1000; break;
                }
                result.Offset = TimeSpan.FromSeconds(sign * number);
                result.Type = SvgOffsetValueType.Offset;
                return result;
            }
            // Each part multiplies the total so far by 60 before it is added: "1:02.5" and
            // "0:01:02.5" both give 62.5 s.
            string[] parts = value.Split(':');
            if (parts.Length >= 2 && parts.Length <= 3)
            {
                double seconds = 0;
                foreach (string part in parts)
                {
                    double number;
                    if (!double.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    {
                        // A part that is not a number ends the sum, and the value is still an
                        // offset: "1:x" gives 1 s.
                        break;
                    }
                    seconds = seconds * 60 + number;
                }
                result.Offset = TimeSpan.FromSeconds(sign * seconds);
                result.Type = SvgOffsetValueType.Offset;
                return result;
            }
            // An event or syncbase reference ("id.begin", "click"): kept by name.
            int dot = value.IndexOf('.');
            result.MainTarget = dot > 0 ? value.Substring(0, dot) : value;
            result.SubTarget = dot > 0 ? value.Substring(dot + 1) : string.Empty;
            // Only the first dot splits, and any offset stays in SubTarget: "a.begin+1s" gives
            // SubTarget "begin+1s". A value starting with a dot is kept whole as an event name.
            result.Type = dot > 0 ? SvgOffsetValueType.SyncBase : SvgOffsetValueType.Event;
            return result;
        }

        public static ISvgOffsetValue[] ParseList(string value)
        {
            List<ISvgOffsetValue> list = new List<ISvgOffsetValue>();
            foreach (string item in (value ?? string.Empty).Split(';'))
            {
                // Empty items, such as the one after a trailing ';', are skipped.
                if (item.Trim().Length > 0)
                {
                    list.Add(Parse(item));
                }
            }
            return list.ToArray();
        }
    }

    /// <summary>
    /// The timing of an animation element: simple duration (dur), the first offset begin, and
    /// the active end from repeatCount, repeatDur, end, min and max.
    /// </summary>
    public class SvgTimeControl : ITimeControl
    {
        private readonly SvgAnimationElement _element;
        private double _simpleDuration;
        private Interval _activeInterval;

        public SvgTimeControl(SvgAnimationElement element)
        {
            _element = element;
            Initialize();
        }

        public void Initialize()
        {
            SvgAnimationTiming timing = new SvgAnimationTiming(_element);
            // Anything but a clock value, including a missing dur, makes the simple duration
            // infinite.
            _simpleDuration = timing.AnimDur.Type == SvgOffsetValueType.Offset ? timing.AnimDur.Offset.TotalSeconds : double.PositiveInfinity;
            double begin = 0;
            // Only the first plain offset in begin counts. Event and syncbase begins are passed
            // over, and with none the begin is 0.
            foreach (ISvgOffsetValue value in timing.AnimBegin)
            {
                if (value.Type == SvgOffsetValueType.Offset)
                {
                    begin = value.Offset.TotalSeconds;
                    break;
                }
            }
            double active = _simpleDuration;
            string repeatCount = _element.GetAttribute("repeatCount").Trim();
            if (repeatCount == "indefinite")
            {
                active = double.PositiveInfinity;
            }
            else if (repeatCount.Length > 0)
            {
                double count;
                // A count that is not a number leaves one simple duration. With dur 2s and
                // repeatCount 2.5, the active duration is 5 s.
                if (double.TryParse(repeatCount, NumberStyles.Float, CultureInfo.InvariantCulture, out count))
                {
                    active = _simpleDuration * count;
                }
            }
            if (_element.HasAttribute("repeatDur"))
            {
                ISvgOffsetValue repeatDur = SmilClock.Parse(_element.GetAttribute("repeatDur"));
                double repeatSeconds = repeatDur.Type == SvgOffsetValueType.Offset ? repeatDur.Offset.TotalSeconds : double.PositiveInfinity;
                // With both repeatCount and repeatDur, the shorter wins, so dur 2s, repeatCount 3
                // and repeatDur 5s give 5 s. repeatDur alone replaces the simple duration.
                active = repeatCount.Length > 0 ? Math.Min(active, repeatSeconds) : repeatSeconds;
            }
            double end = begin + active;
            // Only the first end offset not before begin counts, and only if it is earlier. With
            // begin 1s, dur 4s and end 3s, the interval is [1, 3].
            foreach (ISvgOffsetValue value in timing.AnimEnd)
            {
                if (value.Type == SvgOffsetValueType.Offset && value.Offset.TotalSeconds >= begin)
                {
                    end = Math.Min(end, value.Offset.TotalSeconds);
                    break;
                }
            }
            // min raises the end and max lowers it, both measured from begin. max is applied last,
            // so it wins when max is below min.
            if (timing.AnimMin.Type == SvgOffsetValueType.Offset)
            {
                end = Math.Max(end, begin + timing.AnimMin.Offset.TotalSeconds);
            }
            if (timing.AnimMax.Type == SvgOffsetValueType.Offset)
            {
                end = Math.Min(end, begin + timing.AnimMax.Offset.TotalSeconds);
            }
            _activeInterval = new Interval(begin, end);
        }

        public double SimpleDuration { get { return _simpleDuration; } }
        public Interval ActiveInterval { get { return _activeInterval; } }

        public event EventHandler ActiveDurationBegin;
        public event EventHandler SimpleDurationRestart;
        public event EventHandler ActiveDurationEnd;

        /// <summary>
        /// Handlers receive the animation element as sender.
        /// </summary>
        public void FireActiveDurationBegin() { if (ActiveDurationBegin != null) ActiveDurationBegin(_element, EventArgs.Empty); }
        public void FireSimpleDurationRestart() { if (SimpleDurationRestart != null) SimpleDurationRestart(_element, EventArgs.Empty); }
        public void FireActiveDurationEnd() { if (ActiveDurationEnd != null) ActiveDurationEnd(_element, EventArgs.Empty); }
    }

    /// <summary>The href of an animation element.</summary>
    public class SvgAnimation
    {
        private readonly SvgAnimationElement _element;
        public SvgAnimation(SvgAnimationElement element) { _element = element; }
        public ISvgAnimatedString Href { get { return new SvgAnimatedString(_element, "href", SvgDocument.XLinkNamespace); } }
    }

    /// <summary>attributeName and attributeType.</summary>
    public class SvgAnimationAttribute
    {
        private readonly SvgAnimationElement _element;
        public SvgAnimationAttribute(SvgAnimationElement element) { _element = element; }
        public string AnimAttributeName { get { return _element.GetAttribute("attributeName"); } }

        public AttributeTypeType AnimAttributeType
        {
            get
            {
                // This is case-sensitive: only "CSS" and "XML" are known. Anything else, including
                // no attribute, is Auto.
                switch (_element.GetAttribute("attributeType"))
                {
                    case "CSS": return AttributeTypeType.Css;
                    case "XML": return AttributeTypeType.Xml;
                    default: return AttributeTypeType.Auto;
                }
            }
        }
    }

    /// <summary>begin, dur, end, min, max, restart, repeatCount and fill.</summary>
    public class SvgAnimationTiming
    {
        private readonly SvgAnimationElement _element;
        public SvgAnimationTiming(SvgAnimationElement element) { _element = element; }

        public ISvgOffsetValue[] AnimBegin
        {
            get
            {
                ISvgOffsetValue[] begin = SmilClock.ParseList(_element.GetAttribute("begin"));
                // Without a usable begin item, the animation begins at 0 s.
                return begin.Length > 0 ? begin : new ISvgOffsetValue[] { SmilClock.Parse("0s") };
            }
        }

        public ISvgOffsetValue AnimDur { get { return SmilClock.Parse(_element.GetAttribute("dur")); } }
        public ISvgOffsetValue[] AnimEnd { get { return SmilClock.ParseList(_element.GetAttribute("end")); } }
        public ISvgOffsetValue AnimMin { get { return SmilClock.Parse(_element.GetAttribute("min")); } }
        public ISvgOffsetValue AnimMax { get { return SmilClock.Parse(_element.GetAttribute("max")); } }
        /// <summary>
        /// Any value other than "freeze" means remove.
        /// </summary>
        public FillType AnimFill { get { return _element.GetAttribute("fill") == "freeze" ? FillType.Freeze : FillType.Remove; } }

        public ISvgOffsetValue AnimRepeatCount
        {
            get
            {
                SmilOffsetValue value = new SmilOffsetValue();
                string count = _element.GetAttribute("repeatCount").Trim();
                double number;
                if (double.TryParse(count, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    // The count is stored in Offset as seconds, so repeatCount 3 gives 3 s. A
                    // non-number, "indefinite" or no attribute gives Indefinite.
                    value.Offset = TimeSpan.FromSeconds(number);
                    value.Type = SvgOffsetValueType.Offset;
                }
                else
                {
                    value.Type = SvgOffsetValueType.Indefinite;
                }
                return value;
            }
        }

        public RestartType AnimRestart
        {
            get
            {
                switch (_element.GetAttribute("restart"))
                {
                    case "whenNotActive": return RestartType.WhenNotActive;
                    case "never": return RestartType.Never;
                    // Unknown values and a missing attribute mean always.
                    default: return RestartType.Always;
                }
            }
        }
    }

    /// <summary>calcMode, values, keyTimes, keySplines, from, to and by.</summary>
    public class SvgAnimationValue
    {
        private readonly SvgAnimationElement _element;
        public SvgAnimationValue(SvgAnimationElement element) { _element = element; }

        private string[] List(string name)
        {
            string value = _element.GetAttribute(name).Trim();
            if (value.Length == 0)
            {
                return new string[0];
            }
            string[] items = value.Split(';');
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = items[i].Trim();
            }
            // Items are trimmed and empty ones dropped: "0; ;1" gives ["0", "1"].
            return Array.FindAll(items, s => s.Length > 0);
        }

        public CalcModeType CalcMode
        {
            get
            {
                switch (_element.GetAttribute("calcMode"))
                {
                    case "discrete": return CalcModeType.Discrete;
                    case "paced": return CalcModeType.Paced;
                    case "spline": return CalcModeType.Spline;
                    // animateMotion with no calcMode defaults to paced. Every other case,
                    // including unknown values, is linear.
                    default: return _element is SvgAnimateMotionElement && !_element.HasAttribute("calcMode") ? CalcModeType.Paced : CalcModeType.Linear;
                }
            }
        }

        public string[] Values { get { return List("values"); } }
        public string[] KeyTimes { get { return List("keyTimes"); } }
        public string[] KeySplines { get { return List("keySplines"); } }
        public string From { get { return _element.GetAttribute("from"); } }
        public string To { get { return _element.GetAttribute("to"); } }
        public string By { get { return _element.GetAttribute("by"); } }
    }

    /// <summary>additive and accumulate.</summary>
    public class SvgAnimationAddition
    {
        private readonly SvgAnimationElement _element;
        public SvgAnimationAddition(SvgAnimationElement element) { _element = element; }
        /// <summary>
        /// Only "sum" counts here. Any other value gives replace or none.
        /// </summary>
        public AdditiveType AnimAdditive { get { return _element.GetAttribute("additive") == "sum" ? AdditiveType.Sum : AdditiveType.Replace; } }
        public AccumulateType AnimAccumulate { get { return _element.GetAttribute("accumulate") == "sum" ? AccumulateType.Sum : AccumulateType.None; } }
    }
}

namespace Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering
{
    /// <summary>An animation node as the animation server drives it.</summary>
    public interface ISvgCommonAnimation
    {
        ITimeControl TimeControl { get; }
        RenderingNode TargetNode { get; }
        void Reset();
        void OnBegin(double time);
        void OnRepeat(double iteration);
        void OnEnd(double time);
        float[] AnimationFunction(double simpleTime, double activeTime, bool accumulate, bool additive);
        RenderingNode GetRoot();
    }

    /// <summary>Runs the animations of a document.</summary>
    public interface IGraphicsAnimationServer
    {
        bool Add(ISvgCommonAnimation item);
        bool ProcessAnimationAt(double time);
        void Start();
        void Stop();
    }
}

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces
{
    using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;

    public interface IAnimationAttributes { AnimationAttributes Animation { get; set; } }
    public interface IAnimationAttributeAttributes { AnimationAttributeAttributes AnimationAttribute { get; set; } }
    public interface IAnimationTimingAttributes { AnimationTimingAttributes AnimationTiming { get; set; } }
    public interface IAnimationValueAttributes { AnimationValueAttributes AnimationValue { get; set; } }
    public interface IAnimationAdditionAttributes { AnimationAdditionAttributes AnimationAddition { get; set; } }
}
