/*
 * Animates one attribute of a target SVG element. It reads timing, value and addition settings
 * from the animation DOM element, turns the from/to/by or values lists into numeric keyframes for
 * each comma-separated component, and writes the interpolated result back to the target as text.
 * SetAttributesFromDom fills the string fields and the duration, InitializeTemporaryFields then
 * builds _values and _keyTimes from them, and AnimationFunction is evaluated each frame with the
 * simple time. OnBegin, OnRepeat and OnEnd set the additive and accumulate offsets or write the
 * final value, and Reset restores the attribute text captured at load.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Smil;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;
using Valvavel.Core.Presentation.VectorGraphics.Text;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.Animation
{
	public abstract class SvgCommonAnimation : GraphicsNode, ISvgCommonAnimation
	{
		/// <summary>
		/// Length of one simple iteration in seconds, taken from dur; key times are scaled to it,
		/// so a keyTimes entry of 0.5 with a 4 s dur becomes 2.
		/// </summary>
		protected double _simpleDuration;
		/// <summary>
		/// Indexed [component][keyframe]: for values {"0,0", "10,20"}, _values[1] is {0, 20}.
		/// </summary>
		protected double[][] _values;
		/// <summary>
		/// Keyframe count of the rank last processed by InitializeTemporaryFieldsByRank;
		/// DiscreteCalculation divides the duration by it.
		/// </summary>
		protected int _numberOfValues;
		protected CalcModeType _calcMode;
		/// <summary>
		/// Absolute keyframe times in seconds, starting at 0, shared by all ranks and rebuilt for
		/// each one.
		/// </summary>
		protected double[] _keyTimes;
		protected Bezier[] _splines;
		protected int _valueIndex;

		//Animation Addition
		protected double[] _additive;
		/// <summary>
		/// Offset from earlier iterations, set in OnRepeat and added by AnimationFunction when
		/// accumulate is requested; _additive holds the base captured in OnBegin.
		/// </summary>
		protected double[] _accumulate;
		protected double[] _prevValue;

		//temporary auxiliar elements from DOM
		protected string _attName;
		/// <summary>
		/// Comma-split components of from, by and to; an empty attribute splits to one empty
		/// string, which IsEmptyArray treats as absent.
		/// </summary>
		protected string[] _attFrom;
		protected string[] _attBy;
		protected string[] _attTo;
		protected string[][] _attValues;
		protected string[] _attKeyTimes;
		protected string[] _attKeySplines;

		/// <summary>
		/// Number of components per animated value, e.g. 2 for "10,20"; it sizes every
		/// per-component array.
		/// </summary>
		protected int _valQuanty;
		protected string initialValue;

		protected AnimationCommonAttributes _attributes;
		protected RenderingNode _targetNode;
		protected ITimeControl _timeControl;

		protected SvgCommonAnimation(string nodetype) : base(nodetype) { }

		public ITimeControl TimeControl
		{
			get { return _timeControl; }
			set { _timeControl = value; }
		}

		public RenderingNode TargetNode
		{
			get { return _targetNode; }
			set{_targetNode = value;}
		}

		/// <summary>
		/// Reads the parsed strings, _calcMode and _simpleDuration, so it must run after
		/// SetAttributesFromDom. The component count comes from the first values entry, or else
		/// from the longest of from, to and by.
		/// </summary>
		protected virtual void InitializeTemporaryFields(SvgElement el)
		{
			//Verifying which values to consider from dom.
			if (IsEmptyArray(_attValues))
			{
				_valQuanty = Math.Max(Math.Max(_attFrom.Length, _attTo.Length), _attBy.Length);
			}
			else
			{
				_valQuanty = _attValues[0].Length;
			}
			_values = new double[_valQuanty][];
			_prevValue = new double[_valQuanty];
			_accumulate = new double[_valQuanty];
			_additive = new double[_valQuanty];
			if (_calcMode == CalcModeType.Spline)
			{
				// Each keySplines entry holds four comma-separated control coordinates, one curve
				// per segment between adjacent keyframes.
				_splines = new Bezier[_attKeySplines.Length];
				for (int i = 0; i < _attKeySplines.Length; i++)
				{
					string[] tmpstr = _attKeySplines[i].Split(',');
					_splines[i] = new Bezier(tmpstr[0].GetFloatValue(0), tmpstr[1].GetFloatValue(0), tmpstr[2].GetFloatValue(0), tmpstr[3].GetFloatValue(0));
				}
			}

			for (int i = 0; i < _valQuanty; i++)
			{
				InitializeTemporaryFieldsByRank(el, i, ref _values[i]);
			}
		}

		/// <summary>
		/// Builds the keyframe list for one component. Without values it is a two-point list: from,
		/// then from plus by when by is set, else to. For example, from 5 and by 3 give {5, 8}.
		/// </summary>
		protected virtual void InitializeTemporaryFieldsByRank(SvgElement el, int rank, ref double[] values)
		{
			ISvgElement target = (el as ISvgAnimationElement).TargetElement;

			//Values
			if (IsEmptyArray(_attValues))
			{
				values = new double[2];
				values[0] = _attFrom[rank].GetFloatValue(0);
				if (!IsEmptyArray(_attBy))
				{
					values[1] = values[0] + _attBy[rank].GetFloatValue(0);
				}
				else
				{
					values[1] = _attTo[rank].GetFloatValue(0);
				}

			}
			else
			{
				values = new double[_attValues.Length];
				for (int i = 0; i < _attValues.Length; i++)
				{
					values[i] = _attValues[i][rank].GetFloatValue(0);
				}
			}
			// With a single value, no key times are built. Spline mode then depends on
			// _keyTimes left over from an earlier rank.
			_numberOfValues = values.Length;

			// Sum of the absolute steps, so that in paced mode each segment's share of time is
			// proportional to its distance.
			double totalDiference = 0;
			if (_numberOfValues > 1)
			{
				for (int i = 1; i < values.Length; i++)
				{
					totalDiference += Math.Abs(values[i] - values[i - 1]);
				}
				
				//KeyTimes
				_keyTimes = new double[_numberOfValues];
				_keyTimes[0] = 0;
				for (int i = 1; i < _keyTimes.Length; i++)
				{
					// For values {0, 10, 30} over 4 s, paced mode gives {0, 1.333, 4}. Three
					// keyTimes 0, 0.25, 1 give {0, 1, 4}. Otherwise equal spacing gives {0, 2, 4}.
					if (_calcMode == CalcModeType.Paced)
					{
						_keyTimes[i] = _keyTimes[i - 1] + Math.Abs((values[i] - values[i - 1]) * _simpleDuration / totalDiference);
					}
					else if (_attKeyTimes.Length == _numberOfValues)
					{
						// keyTimes are fractions of the simple duration and are used only when
						// their count equals the keyframe count.
						_keyTimes[i] = (_attKeyTimes[i].GetFloatValue(0) * _simpleDuration);
					}
					else
					{
						_keyTimes[i] = _keyTimes[i - 1] + _simpleDuration / (_numberOfValues - 1);
					}
				}
			}

		} // pega os valores das animações das tags


		/// <summary>
		/// Dispatches on calcMode; a mode not listed leaves the result at 0.
		/// </summary>
		protected virtual float GetAnimationResult(double simpleTime, double activeTime, int rank, double[] values)
		{
			double result = 0;
			switch (_calcMode)
			{
				case CalcModeType.Discrete:
					result = DiscreteCalculation(simpleTime, values);
					break;
				case CalcModeType.Spline:
					result = SplineCalculation(simpleTime, values, rank);
					break;
				case CalcModeType.Linear:
					result = LinearCalculation(simpleTime, values);
					break;
				case CalcModeType.Paced:
					result = PacedCalculation(simpleTime, values);
					break;
			}

			_prevValue[rank] = result;
			return (float)result;
		}


		/// <summary>
		/// Evaluates every component, adds the offsets requested, then writes the joined text to
		/// the target attribute named by _attName and returns the same numbers.
		/// </summary>
		public virtual float[] AnimationFunction(double simpleTime, double activeTime, bool accumulate, bool additive)
		{

			float[] result = new float[_valQuanty];
			for (int i = 0; i < _valQuanty; i++)
			{
				result[i] = GetAnimationResult(simpleTime, activeTime, i, _values[i]);

				if (accumulate)
				{
					result[i] += (float)_accumulate[i];
				}
				if (additive)
				{
					result[i] += (float)_additive[i];
				}
			}
SetAttribute(_attName, BuildValue(result));

			return result;
		}


		/// <summary>
		/// Writes to the animation's target element rather than to this node, and does nothing when
		/// there is no target.
		/// </summary>
		public override void SetAttribute(string attName, string attValue)
		{
			ISvgElement target = (DomNode as ISvgAnimationElement).TargetElement;
			if (target != null) { 
				target.SetAttribute(attName, attValue);
			}
		}


		/// <summary>
		/// The order of these steps matters. The attribute-name block sets _attName before the
		/// value block reads the target's current value with it, and the timing block sets the
		/// duration that key times are scaled by.
		/// </summary>
		public override void SetAttributesFromDom<T>(T svgEl)
		{
			base.SetAttributesFromDom(svgEl);

			SvgAnimationElement animEl = svgEl as SvgAnimationElement;
			animEl.TimeControl.Initialize();
			_targetNode = GetGraphNodeByDomLink(animEl.TargetElement) as GraphicsNode;
			_timeControl = animEl.TimeControl;

			//	AnimationAttributes:
			if (_attributes is IAnimationAttributes)
			{
				IAnimationAttributes animAttributes = (IAnimationAttributes) _attributes;
				SvgAnimation attSvgAnimation = new SvgAnimation(animEl);

				animAttributes.Animation.Href = attSvgAnimation.Href.AnimVal;
			}

			//	AnimationAttributeAttributes:
			if (_attributes is IAnimationAttributeAttributes)
			{
				IAnimationAttributeAttributes attributes = (IAnimationAttributeAttributes) _attributes;

				SvgAnimationAttribute attSvgAnimationAttribute = new SvgAnimationAttribute(animEl);
				attributes.AnimationAttribute.AttributeName = attSvgAnimationAttribute.AnimAttributeName;
				attributes.AnimationAttribute.AttributeType = attSvgAnimationAttribute.AnimAttributeType;

				_attName = attributes.AnimationAttribute.AttributeName;
			}

			//	Animation timing
			if (_attributes is IAnimationTimingAttributes)
			{
				IAnimationTimingAttributes attributes = (IAnimationTimingAttributes) _attributes;

				SvgAnimationTiming attSvgAnimationTiming = new SvgAnimationTiming(animEl);
				attributes.AnimationTiming.Begin = new ISvgOffsetValue[attSvgAnimationTiming.AnimBegin.Length];
				for (int i = 0; i < attSvgAnimationTiming.AnimBegin.Length; i++)
				{
					attributes.AnimationTiming.Begin[i] = attSvgAnimationTiming.AnimBegin[i];
				}
				attributes.AnimationTiming.Dur = attSvgAnimationTiming.AnimDur;
				attributes.AnimationTiming.End = new ISvgOffsetValue[attSvgAnimationTiming.AnimEnd.Length];
				for (int i = 0; i < attSvgAnimationTiming.AnimEnd.Length; i++)
				{
					attributes.AnimationTiming.End[i] = attSvgAnimationTiming.AnimEnd[i];
				}
				attributes.AnimationTiming.Fill = attSvgAnimationTiming.AnimFill;
				attributes.AnimationTiming.Max = attSvgAnimationTiming.AnimMax;
				attributes.AnimationTiming.Min = attSvgAnimationTiming.AnimMin;
				attributes.AnimationTiming.RepeatCount = attSvgAnimationTiming.AnimRepeatCount;
				attributes.AnimationTiming.Restart = attSvgAnimationTiming.AnimRestart;

				// Only the seconds of the dur offset are kept; all key time arithmetic uses
				// seconds.
				_simpleDuration = attributes.AnimationTiming.Dur.Offset.TotalSeconds;
			}

			//	Animation value
			if (_attributes is IAnimationValueAttributes)
			{
				IAnimationValueAttributes attributes = (IAnimationValueAttributes) _attributes;

				SvgAnimationValue attSvgAnimationValue = new SvgAnimationValue(animEl);
				attributes.AnimationValue.By = attSvgAnimationValue.By;
				attributes.AnimationValue.CalcMode = attSvgAnimationValue.CalcMode;
				attributes.AnimationValue.From = attSvgAnimationValue.From;
				attributes.AnimationValue.KeySplines = attSvgAnimationValue.KeySplines;
				attributes.AnimationValue.KeyTimes = attSvgAnimationValue.KeyTimes;
				attributes.AnimationValue.To = attSvgAnimationValue.To;
				attributes.AnimationValue.Values = attSvgAnimationValue.Values;

				initialValue = animEl.TargetElement.GetAttribute(_attName);

				_attFrom = ParseValue(attributes.AnimationValue.From);
				// With no from, the target's current value becomes the start point.
				if (IsEmptyArray(_attFrom))
				{
					_attFrom = ParseValue(initialValue);
				}
				_attBy = ParseValue(attributes.AnimationValue.By);
				_attTo = ParseValue(attributes.AnimationValue.To);
				_attValues = new string[attributes.AnimationValue.Values.Length][];
				for (int i = 0; i < _attValues.Length; i++)
				{
					_attValues[i] = ParseValue(attributes.AnimationValue.Values[i]);
				}
				_attKeyTimes = attributes.AnimationValue.KeyTimes;
				_attKeySplines = attributes.AnimationValue.KeySplines;
				_calcMode = attributes.AnimationValue.CalcMode;
			}

			//AnimationAddition
			if (_attributes is IAnimationAdditionAttributes)
			{
				IAnimationAdditionAttributes attributes = (IAnimationAdditionAttributes) _attributes;

				SvgAnimationAddition attSvgAnimationAddition = new SvgAnimationAddition(animEl);
				attributes.AnimationAddition.Accumulate = attSvgAnimationAddition.AnimAccumulate;
				attributes.AnimationAddition.Additive = attSvgAnimationAddition.AnimAdditive;
			}
		}

		protected virtual string[] ParseValue(string val)
		{
			return val.Split(',');
		}

		/// <summary>
		/// Joins the components with commas, replacing any comma that a culture's number formatting
		/// produces with a dot, then drops the leading separator: {1.5, 2} gives "1.5,2".
		/// </summary>
		protected virtual string BuildValue(params float[] val)
		{
			string ret = "";
			foreach (float item in val)
			{
				ret+= "," + item.ToString().Replace(',','.');
			}
			return ret.Remove(0,1);
		}

		/// <summary>
		/// Splits the duration into equal slots, one per keyframe, and ignores _keyTimes. With 4 s
		/// and three values, time 3 falls in slot 2; time 4 gives 3, which is clamped to the last
		/// index.
		/// </summary>
		protected virtual double DiscreteCalculation(double simpleTime, double[] values)
		{
			double timePerAnimValue = _simpleDuration / (_numberOfValues);
			_valueIndex = (int)Math.Truncate(simpleTime / timePerAnimValue);
			if (_valueIndex >= values.Length) _valueIndex = values.Length - 1;
			return values[_valueIndex];
		}

		/// <summary>
		/// Finds the segment containing simpleTime, then maps the local fraction t through that
		/// segment's curve; the curve's Y is the eased share of the value change.
		/// </summary>
		protected virtual double SplineCalculation(double simpleTime, double[] values, int bezierAxis)
		{
			_valueIndex = 1;
			while (simpleTime > _keyTimes[_valueIndex])
			{
				_valueIndex++;
				if (_valueIndex >= _keyTimes.Length)
					break;
			}
			if (_valueIndex >= values.Length)
				_valueIndex = values.Length - 1;
			double currentFrame = _keyTimes[_valueIndex] - _keyTimes[_valueIndex - 1];
			double difValue = values[_valueIndex] - values[_valueIndex - 1];
			float t = (float)((simpleTime - _keyTimes[_valueIndex - 1]) / currentFrame);
			PointF point = _splines[_valueIndex - 1].PointOnCubicBezier(t);
			return values[_valueIndex - 1] + difValue * point.Y;
		}

		protected virtual double LinearCalculation(double simpleTime, double[] values)
		{
			//this method behave like the same of PacedCalculation...
			return PacedCalculation(simpleTime, values);
		}

		/// <summary>
		/// Interpolates between the keyframes around simpleTime. For values {0, 10, 30} and key
		/// times {0, 1.333, 4}, time 2 lands in segment 2: step = 20 / 2.667 = 7.5, so the result
		/// is 10 + 7.5 × 0.667 = 15.
		/// </summary>
		protected virtual double PacedCalculation(double simpleTime, double[] values)
		{
			if (values.Length < 2)
				return values[0];
			_valueIndex = 1;
			while (simpleTime > _keyTimes[_valueIndex])
			{
				_valueIndex++;
				if (_valueIndex >= _keyTimes.Length)
					break;
			}
			// When simpleTime passes every key time the loop stops at the array length, and this
			// clamp falls back to the last segment.
			if (_valueIndex >= values.Length)
				_valueIndex = values.Length - 1;
			double currentFrame = _keyTimes[_valueIndex] - _keyTimes[_valueIndex - 1];
			double difValue = values[_valueIndex] - values[_valueIndex - 1];
			double stepValue = difValue / currentFrame;
			return values[_valueIndex - 1] + stepValue * (simpleTime - _keyTimes[_valueIndex - 1]);
		}


		#region ISvgCommonAnimation Members


		/// <summary>
		/// For additive sum, stores the target's current components as a base added to every later
		/// result.
		/// </summary>
		public virtual void OnBegin(double time)
		{
			IAnimationAdditionAttributes atts = (IAnimationAdditionAttributes)_attributes;
			if ((atts != null) && (atts.AnimationAddition.Additive == AdditiveType.Sum))
			{
				for (int i = 0; i < _valQuanty; i++)
				{
					_additive[i] = ParseValue(_targetNode.DomNode.GetAttribute(_attName))[i].GetFloatValue(0);
				}
			}
		}

		/// <summary>
		/// For accumulate sum, the offset is the last keyframe times the iteration: a last value of
		/// 10 at iteration 2 gives 20.
		/// </summary>
		public virtual void OnRepeat(double iteration)
		{
			IAnimationAdditionAttributes atts = (IAnimationAdditionAttributes)_attributes;
			if ((atts != null) && (atts.AnimationAddition.Accumulate == AccumulateType.Sum))
			{
				for (int i = 0; i < _valQuanty; i++)
				{
					_accumulate[i] = _values[i][_values[i].Length - 1] * iteration;
				}

			}
		}

		/// <summary>
		/// Remove evaluates at time 0 without offsets, writing the first keyframe. Freeze evaluates
		/// at the end of the active interval with the offsets kept.
		/// </summary>
		public virtual void OnEnd(double time)
		{
			IAnimationTimingAttributes atts = (IAnimationTimingAttributes)_attributes;
			if (atts != null)
			{
				FillType fillType = atts.AnimationTiming.Fill;
				switch (fillType)
				{
					case FillType.Remove:
						AnimationFunction(0, 0, false, false);
						break;
					case FillType.Freeze:
						// An active duration of 10 s with a 4 s dur gives 2 s; 8 s gives 0, which
						// becomes 4 s so the last value is held, not the first.
						double stime = _timeControl.ActiveInterval.Duration % _simpleDuration;
						stime = (stime == 0) ? _simpleDuration : stime;
						AnimationFunction(stime, _timeControl.ActiveInterval.Duration, true, true);
						break;
				}
			}
		}

		#endregion

		/// <summary>
		/// Treats null, zero length, and the single empty string that splitting empty text yields
		/// as empty.
		/// </summary>
		protected bool IsEmptyArray(string[] strArr)
		{
			if (strArr == null || strArr.Length == 0)
			{
				return true;
			}
			if (strArr.Length == 1 && strArr[0] == "")
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Inspects only a one-item array's first entry; two or more entries count as non-empty.
		/// </summary>
		protected bool IsEmptyArray(string[][] strArr)
		{
			if (strArr == null || strArr.Length == 0)
			{
				return true;
			}
			if (strArr.Length == 1)
			{
				if (strArr[0] == null || strArr[0][0] == "")
				{
					return true;
				}
			}
			return false;
		}

		//	If fill="freeze" atribute be set to "remove", this method must be
		//call when the animation finishes.
		//	Else if fill="freeze", this method must be called anytime
		//SmilTime.ActivationTime value be negative.
		public virtual void Reset()
		{
			// Clears both offsets, then puts back the attribute text captured at load.
			for (int i = 0; i < _valQuanty; i++)
			{
				_accumulate[i] = 0;
				_additive[i] = 0;
			}

			GraphicsNode target = _targetNode as GraphicsNode;
			if (target != null)
			{
				target.DomNode.SetAttribute(_attName, initialValue);
			}
		}

		RenderingNode ISvgCommonAnimation.GetRoot()
		{
			return this.GetRoot();
		}
	}
}
