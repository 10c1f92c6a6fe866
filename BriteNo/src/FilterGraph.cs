/*
 * Turns the filter and crossover settings of a set of processing units into on-screen magnitude
 * and phase curves. For each filter device, FilterCurve keeps one Response per pixel column.
 * GetCoeffs converts a device's type, frequency, Q and gain into one or more biquad sections at a
 * fixed 48 kHz rate. UpdateResponse evaluates those sections at log-spaced frequencies across
 * Width, and SumResponses adds all devices column by column and maps the totals to Y positions
 * within Height. A device property change, or a new Width, Height, dbStep or GraphOffset, reruns
 * the needed steps and raises change notifications for MagPoints and PhasePoints.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Numerics;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using TomUtils;
using BriteNo.Digitool;

namespace BriteNo
{
	/// <summary>
	/// Response of one filter device at one pixel column: magnitude in dB and phase in degrees,
	/// each already summed over every biquad section of that device.
	/// </summary>
	public class Response
	{
		public double magnitude;
		public double phase;
	}
	public class FilterCurve : TomUtils.TomsPropertyChangedBase
	{
		Brush _colour = new SolidColorBrush(Color.FromRgb(255, 255, 255));
		public Brush Colour {
			get { return _colour; }
			set { _colour = value; }
		}
		/// <summary>
		/// Decibels per grid step. The drawn span is eight steps, so a new value only re-sums and
		/// remaps; no device response is recomputed.
		/// </summary>
		public double _dbStep = 3.0;
		public double dbStep {
			get {
				return _dbStep;
			}
			set {
				if (_dbStep != value)
				{
					_dbStep = value;
					SumResponses ();
				}
			}
		}

		/// <summary>
		/// Number of grid steps above 0 dB at the top edge. With 4 and a 3 dB step, the top of the
		/// graph is +12 dB and the bottom is -12 dB.
		/// </summary>
		int defaultdbOffset = 4;
		public int GraphOffset {
			get { return defaultdbOffset; }
			set {
				if (defaultdbOffset != value) {
					defaultdbOffset = value;
					SumResponses ();
				}
			}
		}

		public const double maxHz = 20000.0;
		public const double minHz = 20.0;
		/// <summary>
		/// Log10 of the frequency limits, about 1.301 and 4.301, so logRange is 3 decades.
		/// UpdateResponse spreads the pixel columns evenly over that range.
		/// </summary>
		public readonly double maxLogHz;
		public readonly double minLogHz;
		public readonly double logRange;
		private const double kBiquadQFactorMin = 0.004;
		private const double kBiquadQFactorMax = 3.0;
		private const double kBiquadFrequencyMin = 20.0;
		private const double kBiquadFrequencyMax = 20000.0;
		private const double kBiquadGainMin = -18.0;
		private const double kBiquadGainMax = 18.0;
		private const double kBiquadDefaultFrequency = 1000.0;
		private const double kBiquadDefaultQFactor = 0.004;
		private const double kBiquadDefaultGain = 0.0;

		private double _width;

		private double _height;

		public FilterCurve()
		{
			this.maxLogHz = Math.Log10(maxHz);
			this.minLogHz = Math.Log10(minHz);
			this.logRange = this.maxLogHz - this.minLogHz;
		}

		/// <summary>
		/// Registers only FilterUnit instances and the two shoulder devices of each CrossoverUnit;
		/// any other unit type is skipped. The handler is attached so that later property edits
		/// recompute that device. Width is still 0 here, so each list starts empty and the first
		/// sum yields empty curves until a size is assigned. Adding the same device twice makes
		/// Dictionary.Add throw.
		/// </summary>
		public FilterCurve(IEnumerable<ProcessingUnit> units) : this()
		{
			foreach (ProcessingUnit processingUnit in units)
			{
				if (processingUnit is FilterUnit) {
					processingUnit.PropertyChanged += this.FilterChanged;
					AddFilter (processingUnit as FilterUnit);
				}
				else if(processingUnit is CrossoverUnit) {
					CrossoverUnit xover = processingUnit as CrossoverUnit;
					var loShoulder = xover.LoPassShoulder;
					loShoulder.PropertyChanged += this.FilterChanged;
					AddFilter (loShoulder);
					var hiShoulder = xover.HiPassShoulder;
					hiShoulder.PropertyChanged += this.FilterChanged;
					AddFilter (hiShoulder);
				}																
			}
			SumResponses ();
		}

		/// <summary>
		/// A new width rebuilds every device's list, because both the number of columns and their
		/// frequencies depend on Width; the setter then re-sums.
		/// </summary>
		public double Width
		{
			get {
				return _width;
			}
			set
			{
				if(_width!=value)
				{
					_width = value;
					OnPropertyChanged ("Width");
					foreach(var kvp in responseMap)
					{
						UpdateResponse (kvp.Key);
					}
					SumResponses ();
				}
			}
		}
		/// <summary>
		/// Height only scales the Y mapping in SumResponses, but this setter still reruns
		/// UpdateResponse for each device before re-summing.
		/// </summary>
		public double Height
		{
			get {
				return _height;
			}
			set
			{
				if(_height!=value)
				{
					_height = value;
					OnPropertyChanged ("Height");
					foreach(var kvp in responseMap)
					{
						UpdateResponse (kvp.Key);
					}
					SumResponses ();
				}
			}
		}

		/// <summary>
		/// Keyed by the device object itself. FilterChanged looks the device up through the event
		/// sender, so an IFilterDevice that is not in this map only triggers a re-sum.
		/// </summary>
		private Dictionary<IFilterDevice, List<Response>> responseMap = new Dictionary<IFilterDevice, List<Response>> ();

		/// <summary>
		/// Replaced by new collections on each SumResponses call rather than edited in place.
		/// Readers must re-read MagPoints and PhasePoints after the change notification.
		/// </summary>
		PointCollection _magPoints;
		PointCollection _phasePoints;

		public PointCollection MagPoints
		{
			get { return _magPoints; }
		}

		public PointCollection PhasePoints
		{
			get { return _phasePoints; }
		}

		/// <summary>
		/// Recomputes only the sending device's response, then re-sums every device.
		/// </summary>
		protected void FilterChanged(object sender, PropertyChangedEventArgs e)
		{
			var device = (sender as IFilterDevice);
			UpdateResponse(device);
			SumResponses();
		}

		/// <summary>
		/// Sums every filter's dB magnitude and degree phase per pixel column and maps them to
		/// screen Y. With no filter the curves are empty; every list must hold Width points or the
		/// indexer fails.
		/// </summary>
		private void SumResponses()
		{
			// Collects each device's list length; count is taken from the first device.
			var sizes = new List<int>();
			responseMap.ForEach(map => sizes.Add(map.Value.Count));
			sizes.All(size => size == sizes.First());
			var count = sizes.FirstOrDefault();
			_magPoints = new PointCollection();
			_phasePoints = new PointCollection();
			var magTotal = new double[count];
			var phaseTotal = new double[count];
			for (var index = 0; index < count; index++)
			{
				foreach (var kvp in responseMap)
				{
					magTotal[index] += kvp.Value[index].magnitude;
					phaseTotal[index] += kvp.Value[index].phase;
				}
				var mag = magTotal[index];

				// Eight steps span the full height. Example with dbStep 3, offset 4 and Height
				// 400: dbSpan is 24 and offsetFraction is 0.5, so 0 dB lands at y 200, +6 dB at y
				// 100 and +12 dB at y 0, the top edge.
				var dbSpan = this.dbStep * 8;
				var offsetFraction = defaultdbOffset / 8.0;

				var point = -mag / dbSpan * Height;
				point += Height * offsetFraction;
				_magPoints.Add(new Point(index, point));

				// Phase maps +180° to the top, 0° to the middle and -180° to the bottom. A summed
				// phase can exceed ±180°, so a value off the graph is wrapped once by Height.
				// Example with Height 400: 270° gives -100, which wraps to 300, the position of
				// -90°.
				point = phaseTotal[index] / (-180.0) * (Height / 2.0) + Height * 0.5;

				if (point < 0.0)
				{
					point = Height + point;
				}
				else if (point > Height)
				{
					point = point - Height;
				}
				_phasePoints.Add(new Point(index, point));
			}
			OnPropertyChanged ("MagPoints");
			OnPropertyChanged ("PhasePoints");
		}

		/// <summary>
		/// The empty list must exist first, because UpdateResponse does nothing for a device not
		/// yet in the map.
		/// </summary>
		private void AddFilter(IFilterDevice filter)
		{
			responseMap.Add (filter, new List<Response> ());
			UpdateResponse (filter);
		}

		/// <summary>
		/// One biquad section as ResponseAt uses it: numerator b0..b2 and denominator 1 + a1 z^-1 +
		/// a2 z^-2, with the leading term fixed at 1 whatever a0 holds. gain is a flat dB offset
		/// added to the section's magnitude. Unset fields stay 0, which makes a section first
		/// order.
		/// </summary>
		public class Coeffs
		{
			public double a0;
			public double a1;
			public double a2;
			public double b0;
			public double b1;
			public double b2;
			public double gain;
		}

		/// <summary>
		/// Static builders for crossover sections. The Butterworth builders take sin and cos of the
		/// normalised corner frequency; the Bessel builders take the corner in Hz and derive their
		/// own bilinear prewarp at 48 kHz.
		/// </summary>
		public class CrossoverCoeffGenerator
		{
			public static Coeffs Butterworth12_HighPass(double sin_omega_c, double cos_omega_c)
			{
				Coeffs coeffs = new Coeffs();
				// 1/sqrt(2) is the Butterworth Q, so alpha is sin(w0)/(2Q).
				double alpha = sin_omega_c / (2.0 * (1.0 / Math.Sqrt(2.0)));
				double norm = 1.0 + alpha;
				coeffs.a1 = -(2.0 * cos_omega_c) / norm;
				coeffs.a2 = (1.0 - alpha) / norm;
				coeffs.b1 = -(1.0 + cos_omega_c) / norm;
				coeffs.b0 = -coeffs.b1 / 2.0;
				coeffs.b2 = coeffs.b0;
				return coeffs;
			}
			/// <summary>
			/// First-order bilinear section. Dividing by sin+cos+1 is the same as using tan(w0/2) =
			/// sin/(1+cos), which puts the -3 dB point exactly at the corner; a2 and b2 stay 0.
			/// </summary>
			public static Coeffs Butterworth6_HighPass(double sin_omega_c, double cos_omega_c)
			{
				Coeffs coeffs = new Coeffs();
				double norm = sin_omega_c + cos_omega_c + 1.0;
				coeffs.a1 = (sin_omega_c - cos_omega_c - 1.0) / norm;
				coeffs.b0 = (1.0 + cos_omega_c) / norm;
				coeffs.b1 = -(1.0 + cos_omega_c) / norm;
				return coeffs;
			}
			public static Coeffs Butterworth12_LowPass(double sin_omega_c, double cos_omega_c)
			{
				Coeffs coeffs = new Coeffs();
				double alpha = sin_omega_c / (2.0 * (1.0 / Math.Sqrt(2.0)));
				double norm = 1.0 + alpha;
				coeffs.a1 = -(2.0 * cos_omega_c) / norm;
				coeffs.a2 = (1.0 - alpha) / norm;
				coeffs.b1 = (1.0 - cos_omega_c) / norm;
				coeffs.b0 = coeffs.b1 / 2.0;
				coeffs.b2 = coeffs.b0;
				return coeffs;
			}
			/// <summary>
			/// Low-pass counterpart: b0 = b1 = k/(1+k) with k = tan(w0/2). At z = 1, numerator and
			/// denominator are both 2 sin w0 over the norm, giving unit DC gain.
			/// </summary>
			public static Coeffs Butterworth6_LowPass(double sin_omega_c, double cos_omega_c)
			{
				Coeffs coeffs = new Coeffs();
				double norm = sin_omega_c + cos_omega_c + 1.0;
				coeffs.a1 = (sin_omega_c - cos_omega_c - 1.0) / norm;
				coeffs.b0 = sin_omega_c / norm;
				coeffs.b1 = sin_omega_c / norm;
				return coeffs;
			}
			/// <summary>
			/// Second-order section for pole pair i of a Butterworth filter of the given order. Q =
			/// 1/(2 sin(π(i+0.5)/order)), so alpha simplifies to sin(w0)·sin(poleAngle). Order 3
			/// with i 0 gives Q 1; order 4 gives Q of about 1.307 for i 0 and 0.541 for i 1.
			/// </summary>
			public static Coeffs ButterworthHigher_LowPass(double sin_omega_c, double cos_omega_c, double orderindex, double i)
			{
				Coeffs coeffs = new Coeffs();
				double poleAngle = Math.PI / orderindex * (i + 0.5);
				double alpha = sin_omega_c / (2.0 * (1.0 / (2.0 * Math.Sin(poleAngle))));
				double norm = 1.0 + alpha;
				coeffs.a1 = -(2.0 * cos_omega_c) / norm;
				coeffs.a2 = (1.0 - alpha) / norm;
				coeffs.b1 = (1.0 - cos_omega_c) / norm;
				coeffs.b0 = coeffs.b1 / 2.0;
				coeffs.b2 = coeffs.b0;
				return coeffs;
			}
			/// <summary>
			/// High-pass form of the same pole-pair section; only the numerator differs.
			/// </summary>
			public static Coeffs ButterworthHigher_HiPass(double sin_omega_c, double cos_omega_c, double orderindex, double i)
			{
				Coeffs coeffs = new Coeffs();
				double poleAngle = Math.PI / orderindex * (i + 0.5);
				double alpha = sin_omega_c / (2.0 * (1.0 / (2.0 * Math.Sin(poleAngle))));
				double norm = 1.0 + alpha;
				coeffs.a1 = -(2.0 * cos_omega_c) / norm;
				coeffs.a2 = (1.0 - alpha) / norm;
				coeffs.b1 = -(1.0 + cos_omega_c) / norm;
				coeffs.b0 = -coeffs.b1 / 2.0;
				coeffs.b2 = coeffs.b0;
				return coeffs;
			}
			public static Coeffs Bessel12_LowPass(double warp, double q, double f)
			{
				// These coefficients assume a 48 kHz rate.
				double samplePeriod = 1.0 / 48000.0;
				// The requested frequency is scaled by warp before prewarping, and k = 2
				// tan(π·fc·T) is the bilinear prewarp. Every term shares the denominator 4 + 2k/q
				// + k², which brings the leading denominator coefficient to 1. The signs of a1 and
				// a2 match ResponseAt's 1 + a1 z^-1 + a2 z^-2, and the coefficients sum to unit
				// gain at DC.
				double corner = f * warp;
				double k = 2.0 * Math.Tan(Math.PI * corner * samplePeriod);
				double twoKOverQ = 2.0 * k / q;
				double kSquared = Math.Pow(k, 2.0);
				return new Coeffs
				{
					a0 = 1.0,
					a1 = -1.0 * (8.0 - 2.0 * kSquared) / (4.0 + twoKOverQ + kSquared),
					a2 = -1.0 * (-4.0 + twoKOverQ - kSquared) / (4.0 + twoKOverQ + kSquared),
					b0 = kSquared / (4.0 + twoKOverQ + kSquared),
					b1 = 2.0 * kSquared / (4.0 + twoKOverQ + kSquared),
					b2 = kSquared / (4.0 + twoKOverQ + kSquared)
				};
			}
			/// <summary>
			/// Same denominator as the low-pass. The numerator 4(1 - z^-1)² gives zero gain at DC.
			/// </summary>
			public static Coeffs Bessel12_HighPass(double warp, double q, double f)
			{
				double samplePeriod = 1.0 / 48000.0;
				double corner = f * warp;
				double k = 2.0 * Math.Tan(Math.PI * corner * samplePeriod);
				double twoKOverQ = 2.0 * k / q;
				double kSquared = Math.Pow(k, 2.0);
				return new Coeffs
				{
					a0 = 1.0,
					a1 = -1.0 * (8.0 - 2.0 * kSquared) / (4.0 + twoKOverQ + kSquared),
					a2 = -1.0 * (-4.0 + twoKOverQ - kSquared) / (4.0 + twoKOverQ + kSquared),
					b0 = 4.0 / (4.0 + twoKOverQ + kSquared),
					b1 = -8.0 / (4.0 + twoKOverQ + kSquared),
					b2 = 4.0 / (4.0 + twoKOverQ + kSquared)
				};
			}
			/// <summary>
			/// First-order bilinear low-pass at f·warp. a2 and b2 are 0, so ResponseAt evaluates it
			/// as first order.
			/// </summary>
			public static Coeffs Bessel6_LowPass(double warp, double q, double f)
			{
				double samplePeriod = 1.0 / 48000.0;
				double corner = f * warp;
				double k = 2.0 * Math.Tan(Math.PI * corner * samplePeriod);
				return new Coeffs
				{
					a0 = 1.0,
					a1 = -1.0 * (2.0 - k) / (2.0 + k),
					a2 = 0.0,
					b0 = k / (2.0 + k),
					b1 = k / (2.0 + k),
					b2 = 0.0
				};
			}
			/// <summary>
			/// High-pass counterpart with numerator 2(1 - z^-1)/(2+k).
			/// </summary>
			public static Coeffs Bessel6_HighPass(double warp, double q, double f)
			{
				double samplePeriod = 1.0 / 48000.0;
				double corner = f * warp;
				double k = 2.0 * Math.Tan(Math.PI * corner * samplePeriod);
				return new Coeffs
				{
					a0 = 1.0,
					a1 = -1.0 * (2.0 - k) / (2.0 + k),
					a2 = 0.0,
					b0 = 2.0 / (2.0 + k),
					b1 = -2.0 / (2.0 + k),
					b2 = 0.0
				};
			}
		}

		private static double square(double arg)
		{
			return arg * arg;
		}
		/// <summary>
		/// Evaluates a section's transfer function on the unit circle. inFrequency is in radians
		/// per sample, and z^-1 = e^(-jω) is built from cos and sin. Example: at ω 0 both z terms
		/// are 1, so the result is (b0+b1+b2)/(1+a1+a2), the DC gain.
		/// </summary>
		private static Complex ResponseAt(double inFrequency, Coeffs coeffs)
		{
			double sinW = Math.Sin(inFrequency);
			double cosW = Math.Cos(inFrequency);
			double sin2W = Math.Sin(2.0 * inFrequency);
			double cos2W = Math.Cos(2.0 * inFrequency);
			Complex zInverse = new Complex(cosW, -sinW);
			Complex zInverse2 = new Complex(cos2W, -sin2W);
			Complex numerator = coeffs.b0 + coeffs.b1 * zInverse + coeffs.b2 * zInverse2;
			Complex denominator = new Complex(1.0, 0.0) + coeffs.a1 * zInverse + coeffs.a2 * zInverse2;

			return numerator / denominator;
		}
		/// <summary>
		/// Returns the cascade of sections for one device. UpdateResponse adds their dB and degree
		/// results, so listing a section twice doubles both. An unmatched type leaves the list
		/// empty, which draws as a flat 0 dB, 0° response.
		/// </summary>
		private IEnumerable<Coeffs> GetCoeffs(IFilterDevice filter)
		{
			Coeffs coeffs = new Coeffs();
			var coeffList = new List<Coeffs> ();

			var freq = filter.Freq;
			var q = filter.Q;
			// Linear amplitude from the dB gain: +6 dB gives about 1.995, and 0 dB gives exactly
			// 1.
			var A = Math.Pow(10, filter.Gain / 20.0);//gain
			// Normalised angular frequency at the fixed 48 kHz rate; 1 kHz gives about 0.1309 rad.
			var w0 = 2 * Math.PI * freq / 48000.0;
			var sinw0 = Math.Sin(w0);
			var cosw0 = Math.Cos(w0);
			var sqrtA = Math.Sqrt(A);
			// V first becomes sqrt(2^q)/(2^q - 1); with q 1 that is about 1.414.
			var V = Math.Pow(2,q/2);
			V = V / (V * V - 1);
			var temp = sinw0 / (2 * q);//q
			double alpha2 = (w0 * (Math.Sqrt(4 * V * V + 1) -1)) / (V + V);
			// The adjusted V serves as the Q in the second-order forms below: dividing by 2V + sin
			// w0 is the 1 + sin w0/(2V) normalisation multiplied through by 2V.
			V = Math.Sin(alpha2) * sinw0 / (2 * (Math.Cos(alpha2) - cosw0));
			

			var type = filter.Type;

			switch (type)
			{
			// First-order section. Its pole is fixed by the 18000 Hz term q2, and its zero follows
			// the device frequency through warp. The device gain is added as a flat dB offset
			// rather than through A.
			case FilterTypes.horn:
				var rate = 48000;
				var samplePeriod = (1.0 / rate);
				var warp = 2 * Math.Tan(Math.PI * freq * samplePeriod);
				var q2 = 2 * Math.PI * 18000.0 * samplePeriod;

				coeffs.a0 = 1;
				coeffs.a1 = -1.0 * (2.0 - q2) / (2.0 + q2);
				coeffs.a2 = 0;
				coeffs.b0 = ((warp + 2.0) / (2.0 + q2));
				coeffs.b1 = ((warp - 2.0) / (2.0 + q2));
				coeffs.b2 = 0.0;

				coeffs.gain = filter.Gain;
				coeffList.Add (coeffs);
				break;
				
			// Gain enters only through A in the numerator. coeffs.gain stays 0, unlike most other
			// types. At DC the numerator and denominator sums are equal, so the response returns
			// to 0 dB away from the centre.
			case FilterTypes.peq:
				var tempDivider = (2 * V + sinw0);
				coeffs.a1 = -4 * V * cosw0 / tempDivider;//temp
				coeffs.a2 = (2 * V - sinw0) / tempDivider;//temp
				// A coefficients divided by a0, numerator coeffs multiplied by A
				coeffs.b0 = (2 * V + A * sinw0) / tempDivider; //temp
				coeffs.b1 = coeffs.a1;
				coeffs.b2 = (2 * V - A * sinw0) / tempDivider;//temp

				coeffList.Add (coeffs);
				break;
			// Same poles as the peaking form. b0 = V(1+cos)/(2V+sin) equals (1+cos w0)/2 after
			// normalisation, and b1 = -2·b0 puts a double zero at DC. The device gain is added
			// flat in dB.
			case FilterTypes.hpf12:
				{
					tempDivider = (2 * V + sinw0);
					coeffs.a1 = -4 * V * cosw0 / tempDivider;
					coeffs.a2 = (2 * V - sinw0) / tempDivider;

					coeffs.b0 = V * (1 + cosw0)/(2 * V + sinw0);
					coeffs.b1 = -2 * coeffs.b0;
					coeffs.b2 = coeffs.b0;

					coeffs.gain = filter.Gain;
					coeffList.Add(coeffs);
				}
				break;
			// Mirror of the high-pass: a double zero at Nyquist and unit DC gain, plus the device
			// gain as a flat dB offset.
			case FilterTypes.lpf12:
				{
					tempDivider = (2 * V + sinw0);
					coeffs.a1 = -4 * V * cosw0 / tempDivider;
					coeffs.a2 = (2 * V - sinw0) / tempDivider;

					coeffs.b0 = V * (1 - cosw0) / (2 * V + sinw0);
					coeffs.b1 = 2 * coeffs.b0;
					coeffs.b2 = coeffs.b0;

					coeffs.gain = filter.Gain;
					coeffList.Add(coeffs);

				}
				break;
			// With c = (sin w0 - 1)/cos w0, which equals (tan(w0/2) - 1)/(tan(w0/2) + 1), the
			// section is (c + z^-1)/(1 + c z^-1). Its magnitude is 1 at every frequency, so only
			// phase and the flat gain show.
			case FilterTypes.allpass1:

			{
				// First order allpass
				coeffs.b0 = (sinw0 - 1) / cosw0;//temp
				coeffs.b1 = 1;
				coeffs.a1 = coeffs.b0;

				coeffs.gain = filter.Gain;
				coeffList.Add(coeffs);

				break;
			}
			// The numerator is the denominator reversed (a2, a1, 1), which keeps the magnitude at
			// 1 for every frequency.
			case FilterTypes.allpass2:
				tempDivider = (2 * V + sinw0);
				coeffs.a1 = -4 * V * cosw0 / tempDivider;
				coeffs.a2 = (2 * V - sinw0) / tempDivider;
				coeffs.b1 = coeffs.a1;
				coeffs.b0 = coeffs.a2;
				coeffs.b2 = 1;

				coeffs.gain = filter.Gain;
				coeffList.Add(coeffs);

				break;
			// Because a2 = (1 - α)/(1 + α) with α = sin w0/(2V), (1 + a2)/2 equals 1/(1 + α). This
			// gives a notch at w0 with unit gain at DC and Nyquist.
			case FilterTypes.bandstop:
				{
					// VST2 BSF - Okay with A
					tempDivider = (2 * V + sinw0);
					coeffs.a1 = -4 * V * cosw0 / tempDivider;
					coeffs.a2 = (2 * V - sinw0) / tempDivider;

					coeffs.b0 = (1 + coeffs.a2)/2; // equivalent to Vst2 expression in proper max but divides by zero with a = 0
					coeffs.b1 = coeffs.a1;
					coeffs.b2 = coeffs.b0;

					coeffs.gain = filter.Gain;
					coeffList.Add(coeffs);

					break;
				}
			// (1 - a2)/2 equals α/(1 + α), which gives 0 dB at w0. The zeros at DC and Nyquist
			// come from b1 = 0 and b2 = -b0.
			case FilterTypes.bandpass:
				{
					// VST2 Constant Q - Gain 
					tempDivider = (2 * V + sinw0);
					coeffs.a1 = -4 * V * cosw0 / tempDivider;
					coeffs.a2 = (2 * V - sinw0) / tempDivider;

					coeffs.b0 = (1 - coeffs.a2 )/2 ; // equivalent to Vst2 expression in proper max but divides by zero with a = 0
					coeffs.b1 = 0;
					coeffs.b2 = -coeffs.b0;

					coeffs.gain = filter.Gain;
					coeffList.Add(coeffs);

					break;
				}
			// Same first-order bilinear form as Butterworth6_HighPass, plus the device gain in dB.
			case FilterTypes.hpf6:
				{
					coeffs.a1 = (sinw0 - cosw0 - 1) / (sinw0 + cosw0 + 1);//temp
					coeffs.b0 = (cosw0 + 1) / (sinw0 + cosw0 + 1);
					coeffs.b1 = -(coeffs.b0);
                 
					coeffs.gain = filter.Gain;
					coeffList.Add(coeffs);
					break;
				}
			// Same first-order bilinear form as Butterworth6_LowPass, plus the device gain in dB.
			case FilterTypes.lpf6:
				{
					coeffs.a1 = (sinw0 - cosw0 - 1) / (sinw0 + cosw0 + 1);//temp
				coeffs.b0 = (sinw0) / (sinw0 + cosw0 + 1);
				coeffs.b1 = coeffs.b0;

				coeffs.gain = filter.Gain;
				coeffList.Add (coeffs);

				break;
				}
			// Both branches give 0 dB at DC and A at Nyquist. For a boost, z = 1 makes numerator
			// and denominator both 2 sin w0/D, and z = -1 leaves 2A(1 + cos w0) over 2(1 + cos
			// w0). The cut branch moves A onto the denominator's sin term instead. Gain 0 takes
			// the else branch with A = 1, which cancels to a flat response. coeffs.gain is not
			// set.
			case FilterTypes.hishelf:
				if (filter.Gain > 0) { // note: Assumes 0 dB frequency gain = 0
					tempDivider = (sinw0 + cosw0 + 1); 
					coeffs.a1 = (sinw0 - cosw0 - 1) / tempDivider;

					// VST2 High Shelf
					coeffs.b0 = (sinw0 + A * cosw0 + A) / tempDivider;
					coeffs.b1 = (sinw0 - A * cosw0 - A)/ tempDivider;
				} else {
				tempDivider = (A * sinw0 + cosw0 + 1); 
                coeffs.a1 = (A * sinw0 - cosw0 - 1)
					/tempDivider;

					// VST2 High Shelf
					coeffs.b0 = A*(sinw0 + cosw0 + 1)
					/tempDivider;
					coeffs.b1 = A*(sinw0 - cosw0 - 1)
					/tempDivider;
				}
				coeffList.Add (coeffs);

				break;
			// Reverse of the high shelf: A at DC and 0 dB at Nyquist in both branches. For a cut,
			// the sin term keeps weight 1 while A scales the cos and constant terms of the
			// denominator.
			case FilterTypes.loshelf:
				if (filter.Gain > 0) {
					tempDivider = (sinw0 + cosw0 + 1);
                coeffs.a1 = (sinw0 - cosw0 - 1) / tempDivider;
					// VST2 Low shelf
					coeffs.b0 = (A*sinw0 + cosw0 + 1) / tempDivider;
					coeffs.b1 = (A*sinw0 - cosw0 - 1) / tempDivider;
				} else {
				tempDivider = (sinw0 + A * cosw0 + A);
				coeffs.a1 = (sinw0 - A * cosw0 - A)/tempDivider;
					// VST2 Low shelf  
				coeffs.b0 = A*(sinw0 + cosw0 + 1)/tempDivider;
				coeffs.b1 = A*(sinw0 - cosw0 - 1)/tempDivider;
				}
				coeffList.Add (coeffs);

				break;
			// These crossover types use only sin and cos of w0. Q and the device gain do not reach
			// them, and coeffs.gain stays 0.
			case FilterTypes.bt_hpf12:
				coeffs = CrossoverCoeffGenerator.Butterworth12_HighPass (sinw0, cosw0);
				coeffList.Add (coeffs);
				break;
			case FilterTypes.bt_lpf12:
				coeffs = CrossoverCoeffGenerator.Butterworth12_LowPass (sinw0, cosw0);
				coeffList.Add (coeffs);
				break;
			case FilterTypes.bt_hpf6:
				coeffs = CrossoverCoeffGenerator.Butterworth6_HighPass (sinw0, cosw0);
				coeffList.Add (coeffs);
				break;
			// The same first-order section is listed twice, doubling its dB and phase, so the
			// corner, -3 dB once, ends at -6 dB.
			case FilterTypes.lw_hpf12:
				coeffs = CrossoverCoeffGenerator.Butterworth6_HighPass (sinw0, cosw0);
				coeffList.Add (coeffs);
				coeffList.Add (coeffs);
				break;
			case FilterTypes.bt_lpf6:
				coeffs = CrossoverCoeffGenerator.Butterworth6_LowPass (sinw0, cosw0);
				coeffList.Add (coeffs);
				break;
			case FilterTypes.lw_lpf12:
				coeffs = CrossoverCoeffGenerator.Butterworth6_LowPass (sinw0, cosw0);
				coeffList.Add (coeffs);
				coeffList.Add (coeffs);
				break;
			// Two identical Q = 1/√2 sections, so the corner lands at -6 dB.
			case FilterTypes.lw_hpf24:
				coeffs = CrossoverCoeffGenerator.Butterworth12_HighPass (sinw0, cosw0);
				coeffList.Add (coeffs);
				coeffList.Add (coeffs);
				break;
			case FilterTypes.lw_lpf24:
				coeffs = CrossoverCoeffGenerator.Butterworth12_LowPass (sinw0, cosw0);
				coeffList.Add (coeffs);
				coeffList.Add (coeffs);
				break;
			// Third order is built as the Q = 1 pole-pair section followed by a first-order
			// section.
			case FilterTypes.bt_lpf18:
				coeffs = CrossoverCoeffGenerator.ButterworthHigher_LowPass (sinw0, cosw0, 3, 0);
				coeffList.Add (coeffs);
				coeffs = CrossoverCoeffGenerator.Butterworth6_LowPass (sinw0, cosw0);
				coeffList.Add (coeffs);
				break;
			// Fourth order is built as two pole-pair sections, with Q of about 1.307 and 0.541.
			case FilterTypes.bt_lpf24:
				coeffs = CrossoverCoeffGenerator.ButterworthHigher_LowPass (sinw0, cosw0, 4, 0);
				coeffList.Add (coeffs);
				coeffs = CrossoverCoeffGenerator.ButterworthHigher_LowPass (sinw0, cosw0, 4, 1);
				coeffList.Add (coeffs);
				break;
			case FilterTypes.bt_hpf18:
				coeffs = CrossoverCoeffGenerator.ButterworthHigher_HiPass (sinw0, cosw0, 3, 0);
				coeffList.Add (coeffs);
				coeffs = CrossoverCoeffGenerator.Butterworth6_HighPass (sinw0, cosw0);
				coeffList.Add (coeffs);
				break;
			case FilterTypes.bt_hpf24:
				coeffs = CrossoverCoeffGenerator.ButterworthHigher_HiPass (sinw0, cosw0, 4, 0);
				coeffList.Add (coeffs);
				coeffs = CrossoverCoeffGenerator.ButterworthHigher_HiPass (sinw0, cosw0, 4, 1);
				coeffList.Add (coeffs);
				break;
			// Bessel types pass the device frequency in Hz with a fixed warp and Q for each
			// section. The generators compute their own prewarp, so w0, V and the device gain are
			// not used here.
			case FilterTypes.bs_lpf12:
				coeffs = CrossoverCoeffGenerator.Bessel12_LowPass (1.271288, 0.577, freq);
				coeffList.Add (coeffs);
				break;
			case FilterTypes.bs_hpf12:
				coeffs = CrossoverCoeffGenerator.Bessel12_HighPass (0.785874, 0.577, freq);
				coeffList.Add (coeffs);
				break;
			case FilterTypes.bs_lpf18:
				coeffs = CrossoverCoeffGenerator.Bessel12_LowPass (1.44894, 0.691, freq);
				coeffList.Add (coeffs);
				coeffs = CrossoverCoeffGenerator.Bessel6_LowPass (1.32354, 0.691, freq);
				coeffList.Add (coeffs);
				break;
			case FilterTypes.bs_hpf18:
				coeffs = CrossoverCoeffGenerator.Bessel12_HighPass (0.68997438, 0.691, freq);
				coeffList.Add (coeffs);
				coeffs = CrossoverCoeffGenerator.Bessel6_HighPass (0.75668946, 0.691, freq);
				coeffList.Add (coeffs);
				break;
			case FilterTypes.bs_lpf24:
				coeffs = CrossoverCoeffGenerator.Bessel12_LowPass (1.411741, 0.522, freq);
				coeffList.Add (coeffs);
				coeffs = CrossoverCoeffGenerator.Bessel12_LowPass (1.582663, 0.806, freq);
				coeffList.Add (coeffs);
				break;
			case FilterTypes.bs_hpf24:
				coeffs = CrossoverCoeffGenerator.Bessel12_HighPass (0.70834, 0.522, freq);
				coeffList.Add (coeffs);
				coeffs = CrossoverCoeffGenerator.Bessel12_HighPass (0.6313, 0.806, freq);
				coeffList.Add (coeffs);
				break;
			}

			return coeffList;
		}

		/// <summary>
		/// Converts linear modulus to dB: 0.5 gives about -6.02, and a modulus of exactly 0 gives
		/// negative infinity.
		/// </summary>
		public static double magnitude(Complex response)
		{
			return 20.0 * Math.Log10(response.Magnitude);
		}
		/// <summary>
		/// Complex.Phase lies in -π..π, so a single section stays within ±180°; only sums exceed
		/// it.
		/// </summary>
		public static double phase(Complex response)
		{
			return response.Phase * 180.0 / Math.PI;
		}

		/// <summary>
		/// Refills the device's list in place with one Response per pixel column, summing every
		/// section from GetCoeffs. Coefficients are fetched before the map lookup, so they are
		/// computed even for a device that is then skipped.
		/// </summary>
		private void UpdateResponse(IFilterDevice unit)
		{
			var coeffsList = GetCoeffs (unit);
			List<Response> response;
			if (!responseMap.TryGetValue (unit, out response))
			{
				return;
			}
			response.Clear ();
			// Column i maps to 10^(minLogHz + i/Width·logRange) Hz. With Width 300, column 0 is 20
			// Hz, column 100 is 200 Hz, and the last column falls just below 20 kHz. A Width of 0
			// leaves the list empty, and a fractional width rounds the column count up.
			for (double i = 0.0; i < Width; i++) {
				double value = i/Width;
				double hz = Math.Pow(10.0, minLogHz + value * logRange);
				double omega = hz * 2.0 * Math.PI / 48000.0;
				var r = new Response ();

				foreach (var coeffs in coeffsList) {
					var resp = ResponseAt(omega, coeffs);
					// A device flagged by IgnoreInDraw still gets a full-length list of zeros.
					// This keeps every list the same length for SumResponses while adding nothing
					// to the totals.
					r.magnitude += unit.IgnoreInDraw() ? 0 : magnitude(resp) + coeffs.gain;
					r.phase += unit.IgnoreInDraw() ? 0 : phase (resp);
				}
				response.Add (r);
			}
		}
	}
}
