/*
 * Holds one FilterCurve per channel, built from either the input or the output processing chain,
 * and passes graph size and dB scale settings on to every curve. It also supplies the axis labels:
 * fixed frequency and phase labels, and nine dB labels derived from step and offset so they line
 * up with the eight-step span each curve draws.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using BriteNo.Digitool;

namespace BriteNo
{
	public class FilterGraphViewModel : TomUtils.TomsPropertyChangedBase
	{
		public readonly double maxLogHz;
		public readonly double minLogHz;
		public readonly double logRange;

		Thickness _dragOffset = new Thickness(100,100,10,10);
		/// <summary>
		/// Label and value arrays are parallel: label k marks frequency value k.
		/// </summary>
		string[] _frequencyLabels = new string[] { "20","40","100","200","400","1k","2k","4k","10k","20k" };
		double[] _frequencyLabelValues = new double[] { 20, 40, 100, 200, 400, 1000, 2000, 4000, 10000, 20000 };

		private double _left;

		int defaultdbOffset = 4;
		string[] _dbLabels = new string[] { "12", "9", "6", "3", "0", "-3", "-6", "-9", "-12"  };
		/// <summary>
		/// Fixed 45° steps matching FilterCurve's phase mapping: +180 at the top, 0 in the middle
		/// and -180 at the bottom.
		/// </summary>
		string[] _angleLabels = new string[] { "180","135","90", "45","0","-45","-90","-135","-180"};

		double _dbStep = 3.0;

		private double _width;

		private double _height;

		/// <summary>
		/// The default constructor builds a single new Channel and graphs its output chain.
		/// </summary>
		public FilterGraphViewModel() : this(new Channel[] { new Channel() }, false) { }
		public FilterGraphViewModel(Channel channel, bool isInput) : this(new Channel[] { channel }, isInput) { }

		public FilterGraphViewModel(IEnumerable<Channel> channels, bool isInput)
		{
			maxLogHz = Math.Log10(FilterCurve.maxHz);
			minLogHz = Math.Log10(FilterCurve.minHz);
			logRange = maxLogHz - minLogHz;

			Curves = new ObservableCollection<FilterCurve>();
			ReMake(channels, isInput);
		}

		public double Left {
			get { return _left; }
			set
			{
				if (_left != value)
				{
					_left = value;
				}

			}
		}

		public Thickness DragOffset {
			get { return _dragOffset; }
			set { _dragOffset = value; }
		}

		public string[] FrequencyLabels {
			get { return _frequencyLabels; }
		}

		public double[] FrequencyLabelValues {
			get { return _frequencyLabelValues; }
		}

		public string dbStepString {
			get {
				return _dbStep.ToString () + "dB/step";
			}

		}
		/// <summary>
		/// Changing the step relabels the dB axis and pushes the value to each curve, which only
		/// re-sums and remaps its existing responses.
		/// </summary>
		public double dbStep {
			get { return _dbStep; }
			set {
				if (_dbStep != value) {
					_dbStep = value;
					var offset = defaultdbOffset;
					for (var i = 0; i < 9; i++)
					{
						dbLabels[i] = (offset * _dbStep).ToString();
						offset--;
					}
					OnPropertyChanged ("dbLabels");
					OnPropertyChanged ("dbStep");
					OnPropertyChanged ("dbStepString");
					foreach (var curve in Curves)
					{
						curve.dbStep = _dbStep;
					}
				}
			}
		}

		public int GraphOffset {
			get { return defaultdbOffset; }
			set {
				if (defaultdbOffset != value) {
					defaultdbOffset = value;
					OnPropertyChanged ("GraphOffset");
					OnPropertyChanged ("dbLabels");
					foreach (var curve in Curves)
					{
						curve.GraphOffset = defaultdbOffset;
					}
				}
			}
		}

		/// <summary>
		/// Labels run from offset·step down to (offset-8)·step; offset 4 and step 3 give 12, 9,
		/// ..., -12.
		/// </summary>
		public string[] dbLabels {
			get { int offset = defaultdbOffset;
				for (var i = 0; i < 9; i++)
				{
					_dbLabels[i] = ((offset)*_dbStep).ToString();
					offset--;
				}

				return _dbLabels;
			}
		}

		public string[] AngleLabels {
			get { return _angleLabels; }
		}

		/// <summary>
		/// Each curve recomputes all of its device responses when its width changes.
		/// </summary>
		public double Width
		{
			get
			{
				return _width;
			}
			set
			{
				if (_width != value)
				{
					_width = value;
					OnPropertyChanged("Width");
					foreach (var curve in Curves)
					{
						curve.Width = _width;
					}
				}
			}
		}

		public double Height
		{
			get
			{
				return _height;
			}
			set
			{
				if (_height != value)
				{
					_height = value;
					OnPropertyChanged("Height");
					foreach (var curve in Curves)
					{
						curve.Height = _height;
					}
				}
			}
		}

		public ObservableCollection<FilterCurve> Curves { get; private set; }

		/// <summary>
		/// Discards the existing curves and builds new ones, which start at zero width. The loop
		/// afterwards copies the current width, height, step and offset into each curve so they
		/// draw at the current scale.
		/// </summary>
		public void ReMake(IEnumerable<Channel> channels, bool isInput)
		{
			Curves.Clear();
			foreach (var channel in channels)
			{
				if (isInput) {
					Curves.Add(new FilterCurve(channel.InputProcessing));
				} else {
					Curves.Add(new FilterCurve(channel.OutputProcessing));
				}
			}
			foreach (var curve in Curves)
			{
				curve.Width = this.Width;
				curve.Height = this.Height;
				curve.dbStep = this.dbStep;
				curve.GraphOffset = this.GraphOffset;
			}
		}
	}
}
