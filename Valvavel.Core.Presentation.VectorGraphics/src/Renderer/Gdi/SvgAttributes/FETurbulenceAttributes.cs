/*
 * Holds the settings of a turbulence filter primitive: a base frequency for each axis plus a
 * single one, the octave count, seed, stitch option and noise type. The frequencies are doubles
 * that their setters keep at 0 or above, while octaves and seed are stored as given. Both string
 * setters map attribute text to enum values. Unrecognized text falls back to an Unknown member
 * rather than to the default the constructor sets.
 */
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    #region FETurbulenceAttributes

    [System.Serializable()]
    public class FETurbulenceAttributes : FilterPrimitiveAttributes
    {
        private double _baseFrequencyX;
        private double _baseFrequencyY;
        private double _baseFrequency;
        private float _numOctaves;
        private float _seed;
        private SvgFilterStitchOption _stitchTiles;
        private SvgFilterTurbulenceType _type;

        /// <summary>
        /// Starts with all frequencies at 0, one octave, seed 0, no stitching and the Turbulence
        /// type.
        /// </summary>
        public FETurbulenceAttributes()
        {
            BaseFrequencyX = 0;
            BaseFrequencyY = 0;
            BaseFrequency = 0;
            NumOctaves = 1f;
            Seed = 0f;
            StitchTiles = SvgFilterStitchOption.NoStitch;
            Type = SvgFilterTurbulenceType.Turbulence;
        }

        /// <summary>
        /// Negative values become 0, so -0.1 stores 0 and 0.05 is kept. NaN fails the test and is
        /// stored unchanged. BaseFrequencyY follows the same rule.
        /// </summary>
        public double BaseFrequencyX
        {
            get { return _baseFrequencyX; }
            set
            {
                _baseFrequencyX = value;
                if (_baseFrequencyX < 0) _baseFrequencyX = 0;
            }
        }
        public double BaseFrequencyY
        {
            get { return _baseFrequencyY; }
            set
            {
                _baseFrequencyY = value;
                if (_baseFrequencyY < 0) _baseFrequencyY = 0;
            }
        }
        /// <summary>
        /// Stored separately from the X and Y frequencies. Setting it does not update them, and
        /// setting them does not update it.
        /// </summary>
        public double BaseFrequency
        {
            get { return _baseFrequency; }
            set
            {
                _baseFrequency = value;
                if (_baseFrequency < 0) _baseFrequency = 0;
            }
        }
        /// <summary>
        /// Stored as a float without rounding or range checks, so 2.5 or -1 is kept as given.
        /// </summary>
        public float NumOctaves
        {
            get { return _numOctaves; }
            set { _numOctaves = value; }
        }
        public float Seed
        {
            get { return _seed; }
            set { _seed = value; }
        }
        public SvgFilterStitchOption StitchTiles
        {
            get { return _stitchTiles; }
            set { _stitchTiles = value; }
        }
        public SvgFilterTurbulenceType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Exact match only: "fractalNoise" and "turbulence" select their types. Anything else,
        /// including null, stores Unknown rather than the constructor's Turbulence.
        /// </summary>
        public void SetTypeFromString(string str)
        {
            switch (str)
            {
                case "fractalNoise":
                    Type = SvgFilterTurbulenceType.FractalNoise;
                    break;
                case "turbulence":
                    Type = SvgFilterTurbulenceType.Turbulence;
                    break;
                default:
                    Type = SvgFilterTurbulenceType.Unknown;
                    break;
            }
        }
        /// <summary>
        /// Same pattern: "stitch" and "noStitch" select their options, and unrecognized or null
        /// text gives Unknown, not the default NoStitch.
        /// </summary>
        public void SetStitchTilesFromString(string str)
        {
            switch (str)
            {
                case "stitch":
                    StitchTiles = SvgFilterStitchOption.Stitch;
                    break;
                case "noStitch":
                    StitchTiles = SvgFilterStitchOption.NoStitch;
                    break;
                default:
                    StitchTiles = SvgFilterStitchOption.Unknown;
                    break;
            }
        }
    }

    #endregion    
}
