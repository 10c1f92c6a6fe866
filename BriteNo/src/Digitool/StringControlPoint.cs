/*
 * Text-valued control point that mirrors a string hardware command, with the same Enabled,
 * ShouldNotify and Command notifications as the numeric ones. Its ValueString setter trims
 * trailing spaces, runs the validator, writes the command's StringValue and raises events.
 * UpdateFromCommand feeds text from the device through that setter with the Command notification
 * suppressed.
 */
using System;
using DigitoolInterface;
using System.Windows.Media;
using TomUtils;
using System.ComponentModel;

namespace BriteNo.Digitool
{
  public class StringControlPoint : TomsPropertyChangedBase, IControlPoint
  {

    private string defaultValueString;

    public bool Enabled
    {
      get
      {
        return _enabled;
      }
      set
      {
        if (_enabled != value)
        {
          _enabled = value;
          OnPropertyChanged("Enabled");
        }
      }
    }
    private bool _enabled = true;

    public bool ShouldNotify { get; set; }

    /// <summary>
    /// This is a replaceable hook applied to each new text before it is stored and sent; the
    /// default returns it unchanged.
    /// </summary>
    public Func<string, string> validator = delegate(string x)
    {
      return x;
    };

    IStringCommand command;
    string valueString = "";


    public StringControlPoint(IStringCommand command, PropertyChangedEventHandler handler, string defaultValue)
    {
      Enabled = true;
      ShouldNotify = true;

      this.command = command;

      this.PropertyChanged += handler;

      // Sets the field directly, so the default is not sent to the command.
      this.defaultValueString = this.valueString = defaultValue;
    }

    public void UpdateFromCommand(IDigitoolCommand command)
    {
      char[] charsToTrim = { ' ' };
      var strCommnd = command as IStringCommand;
      if (strCommnd == null)
      {
        // Only string commands carry text, so any other command type is rejected.
        throw new ArgumentException();
      }

      var newValue = strCommnd.StringValue.TrimEnd(charsToTrim);

      ShouldNotify = false;
      if (!newValue.Equals(this.ValueString))
      {
        this.ValueString = newValue;
      }
      ShouldNotify = true;
    }

    public Brush Colour { get; set; }
    public string Name {get; set;}

    public IDigitoolCommand Command
    {
      get { return command; }
      set
      {
        if (value is IStringCommand)
        {
          command = value as IStringCommand;
        }
      }
    }

    public double Value { get; set; } //not applicable to string control point

    public string ValueString
    {
      get
      {
        return valueString;
      }
      set
      {

        char[] charsToTrim = { ' ' };
        var v = value.TrimEnd(charsToTrim);

        // Compares the trimmed input with the stored, validated text, so a change in trailing
        // spaces alone never triggers a write.
        if(v == valueString)
          return;
        
        valueString = validator.Invoke(v);
        
        //Set the Hardware
        command.StringValue = valueString;

        OnPropertyChanged("ValueString");

        if(this.ShouldNotify)
        {
          OnPropertyChanged("Command");
        }
      }
    }
  }
}
