/*
 * Groups the processing chains of channels linked by crossover so they can be drawn together on
 * one filter graph, and holds the per-chain view model that backs each channel's input or output
 * popup window. When a popup opens on an output that is in a crossover, BuildCrossoverData finds
 * the leftmost linked channel, walks right through the links, and gives each channel a colour.
 * Each channel is added to the group with that colour before BuildGraph copies the colours onto
 * the graph's curves. The popup's DisplayPanel and Label changes reach the window code through
 * property-change notifications.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TomUtils;

namespace BriteNo.Digitool
{
    //this stores brush and collection of processing unit data for convenience
    public class ProcessingUnitsWithLabelsAndColour
    {
        /// <summary>
        /// The processing chain being shown; Add passes in the channel's OutputProcessing
        /// collection itself.
        /// </summary>
        public ObservableCollection<ProcessingUnit> Units { get; set; }
        public String Label{get;set;}

        /// <summary>
        /// The getter and the setter both clone, so no caller ever gets or changes the stored brush
        /// instance.
        /// </summary>
        private Brush _colour;
        public System.Windows.Media.Brush Colour
        {
            get
            {
                return _colour.Clone();
            }
            set
            {
                _colour = value.Clone();
            }
        }
        public ProcessingUnitsWithLabelsAndColour(ObservableCollection<ProcessingUnit> units, String label, Brush colour)
        {
            this.Units = units;
            this.Label = label;
            this.Colour = colour;
        }
    }
    public class CrossoverGroup : TomsPropertyChangedBase
    {
        /// <summary>
        /// Set to 1 by the parameterless constructor.
        /// </summary>
        public int index;  //used to say what section this corresponds to.
        /// <summary>
        /// Kept in the order the channels were added; BuildGraph passes this to the filter graph,
        /// and Units follows the same order.
        /// </summary>
        public ObservableCollection<Channel> channels = new ObservableCollection<Channel>();
        public ObservableCollection<ProcessingUnitsWithLabelsAndColour> Units { get; private set; }
        public void Clear()
        {
            channels.Clear();
            Units.Clear();
        }
        public CrossoverGroup()
            : this(1)
        {
           
        }
        public CrossoverGroup(int index)
        {
            this.index = index;
            Units = new ObservableCollection<ProcessingUnitsWithLabelsAndColour>();
        }

        public String Label { get; set; }
        public System.Windows.Media.Brush CrossoverBrush { get; set; }

        public FilterGraphViewModel Graph { get; set; }

        /// <summary>
        /// The graph is built once and then remade in place on later calls. The loop needs
        /// Graph.Curves to have a curve for each entry in Units, in the same order as channels.
        /// </summary>
        public void BuildGraph()
        {
            if (Graph == null)
            {
                Graph = new FilterGraphViewModel(channels, false);
            }
            else
            {
                Graph.ReMake(channels, false);
            }

            for (int c = 0, end = Units.Count; c < end; ++c)
            {
                Graph.Curves[c].Colour = Units[c].Colour;
            }
        }

        /// <summary>
        /// The label is the channel index plus one, so ChannelIndex 0 becomes "1". The brush is
        /// read from the channel's own output popup, so CrossoverBrush must be set before Add is
        /// called, as BuildCrossoverData does.
        /// </summary>
        public void Add(Channel channel)
        {
            channels.Add(channel);
            Units.Add(new ProcessingUnitsWithLabelsAndColour(channel.OutputProcessing, (channel.ChannelIndex + 1).ToString(), channel.OutputProcessingPopup.crossoverGroup.CrossoverBrush));
        }
    }







    public class AudioProcessingIOPopup : TomUtils.TomsPropertyChangedBase
    {
        /// <summary>
        /// Tells a channel's output popup apart from its input popup.
        /// </summary>
        public bool isOutput()
        {
            return owner.OutputProcessing == Model;   //ref compare - we want to see if they are the same object
        }

        public Channel owner { get; set;}

        /// <summary>
        /// Filled by the main constructor with four colours, which BuildCrossoverData hands out in
        /// list order.
        /// </summary>
        private readonly List<Brush> brushes;

        public AudioProcessingIOPopup()
        {
            // Only design tools may use this constructor; at run time it throws before building a
            // dummy channel.
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                throw new Exception("this constructor is to only be used by expession blend");
            }
            Channel dummyChannel = new Channel();
            this.Model = dummyChannel.InputProcessing;
            this.DisplayPanel = false;
            _label = "channel1";
        }

        public InputPopupControl NormalPopupControl { get; private set; }
        public CrossoverPopup CrossoverPopupControl { get; private set; }
        public CrossoverGroup crossoverGroup { get; private set; }
        public double MaxPopupWidth
        {
            // The primary screen width less 50, so 1920 gives 1870.
            get { return System.Windows.SystemParameters.PrimaryScreenWidth-50; }
        }
        public double MaxProcessingBlockHeight
        {
            // Sixty percent of the primary screen height, so 1080 gives 648.
            get { return System.Windows.SystemParameters.PrimaryScreenHeight*.6;}
        }
        /// <summary>
        /// Rebuilds the title as "index:value", so index 3 and value "Kick" give "3:Kick", then
        /// raises Label so the bound window title updates.
        /// </summary>
        public void labelchanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            _label = index.ToString() + ":" +(sender as StringControlPoint).ValueString;
            OnPropertyChanged("Label");
        }
        /// <summary>
        /// For example, if channels 2, 3 and 4 are linked and owner is 3, the first loop steps back
        /// to 2; the second loop then adds 2, 3 and 4 in red, yellow and green. The colours are
        /// written to each channel's own output popup group, and this group collects all of them.
        /// </summary>
        public void BuildCrossoverData()
        {
            crossoverGroup.Clear();
            
            Channel chan = owner;
            while (chan.PreviousChannel != null && chan.PreviousChannel.CrossoverToNextChannel)
            {
                chan = chan.PreviousChannel;
            }
            //chan is now the leftmost crossover channel

            int colorindex = 0;
            chan.OutputProcessingPopup.crossoverGroup.CrossoverBrush = brushes[colorindex++];
            crossoverGroup.Add(chan);

            while (chan.CrossoverToNextChannel)
            {
                chan = chan.NextChannel;
                chan.OutputProcessingPopup.crossoverGroup.CrossoverBrush = brushes[colorindex++];
                crossoverGroup.Add(chan);
            }

            crossoverGroup.BuildGraph();
        }

        public FilterGraphViewModel FilterModel { get; private set; }
        /// <summary>
        /// The label's PropertyChanged handler is attached here and keeps Label in step with the
        /// control point.
        /// </summary>
        public AudioProcessingIOPopup(Channel owner,ObservableCollection<ProcessingUnit> model, int index,StringControlPoint label, FilterGraphViewModel filterModel)
        {
            this.brushes = new List<Brush>();
            this.brushes.Add(Brushes.Red);
            this.brushes.Add(Brushes.Yellow);
            this.brushes.Add(Brushes.Green);
            this.brushes.Add(Brushes.DeepSkyBlue);

            this.CrossoverPopupControl = new CrossoverPopup();
            this.NormalPopupControl = new InputPopupControl();

            this.owner = owner;
            this.FilterModel = filterModel;
            this.index = index;
            this.Model = model;
            this.DisplayPanel = false;
            _label = index.ToString() + ":" + label.ValueString;
            label.PropertyChanged += labelchanged;
            this.crossoverGroup = new CrossoverGroup();
            this.crossoverGroup.Label = index.ToString();
        }
        public ObservableCollection<ProcessingUnit> Model { get; set; }


        private int index;
        private string _label;

        public string Label
        {
            get { return _label; }
        }

        /// <summary>
        /// The setter raises a change even when the value is the same; IOMatrix listens for this to
        /// show or hide the window.
        /// </summary>
        private bool _displayPanel;
        public bool DisplayPanel
        {
            get { return _displayPanel; }
            set
            {
                _displayPanel = value;
                OnPropertyChanged("DisplayPanel");
            }
        }
    }
}
