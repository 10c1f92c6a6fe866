namespace DigitoolInterface
{
  using System;
  using System.Linq;
  using System.Text;

  /// <summary>
  /// Holds "NAME argument%", where the argument may be text or a number.
  /// </summary>
  [Serializable]
  public class DigitoolDualStringCommand : IStringCommand, IStringValue
  {
    #region Command Fields
    public string CommandName { get; private set; }
    public string StringValue { get; set; }

    public void fromBuffer( byte[] buffer )
    {
      try
      {
        string responseIpc = Encoding.ASCII.GetString( buffer, 0, buffer.Length );
        // The argument is split on spaces, so only its first word is kept.
        var split = responseIpc.Split( new[] { ' ', '\0', '%' } );
        CommandName = split[0];
        StringValue = split[1];
        // A non numeric argument throws here and is swallowed. The name and text stay set, and
        // Value keeps its previous number.
        Value = int.Parse( StringValue );
      }
      catch
      {
      }
    }

    int _value;
    public int Value
    {
      get { return _value; }
      set
      {
        // StringValue is rewritten only when the number changes. Setting the current value leaves
        // a text argument as it is.
        if ( value != _value )
        {
          _value = value;
          StringValue = value.ToString();
        }
      }
    }
    #endregion

    public IDigitoolCommand ReturnCopy()
    {
      return new DigitoolDualStringCommand( this );
    }

    #region as Buffer Conversion
    /// <summary>
    /// string buffer of the command and properties
    /// it follows then, that this return string is critacal in formatting
    /// the strings AS THEY WOULD BE RECEIVED FROM THE HARDWARE
    /// and must be fully tested to work correctly
    /// </summary>
    public byte[] asBuffer()
    {
      var str = CommandName + " " + StringValue + "%";
      var r = Encoding.ASCII.GetBytes( str );
      return r;
    }
    #endregion

    #region Commands
    /// <summary>
    /// command strings must have the same companion strings
    /// and must be located at the same index, with the same value
    /// </summary>
    public bool Matches( IDigitoolCommand arg )
    {
      return ( ( arg is DigitoolDualStringCommand ) &&
              ( ( arg as DigitoolDualStringCommand ).StringValue == StringValue ) &&
              ( ( arg as DigitoolDualStringCommand ).CommandName == CommandName ) );
    }

    /// <summary>
    /// users may use this method to check if two commands are the 
    /// same when companion string is provided and a specific (perhaps wildcard) index channel
    /// variance in values is ignored
    /// </summary>
    public bool MatchesIgnoreValue( IDigitoolCommand arg )
    {
      // Only the name is compared, so MatchesIgnoreValueAndChannel gives the same result.
      return ( ( arg is DigitoolDualStringCommand ) &&
              ( ( arg as DigitoolDualStringCommand ).CommandName == CommandName ) );
    }

    /// <summary>
    /// users may use this method to check if two commands are the 
    /// same when a companion string is given, variance in the index channel and values are ignored
    /// </summary>
    public bool MatchesIgnoreValueAndChannel( IDigitoolCommand arg )
    {
      return MatchesIgnoreValue( arg );
    }

    /// <summary>
    /// determine the variant size of this object
    /// </summary>
    public uint sizeBytes()
    {
      return ( uint )asBuffer().Length;
    }

    /// <summary>
    /// users may instanciate the IDigitoolCommand object with either a copy
    /// or a fresh instance
    /// </summary>
    public DigitoolDualStringCommand( IDigitoolCommand arg )
    {
      CopyFrom( arg );
    }

    /// users may instanciate the IDigitoolCommand object with either a copy
    /// or a fresh instance
    /// </summary>
    public DigitoolDualStringCommand()
    {
    }
    public DigitoolDualStringCommand( string commandName, string StringValue )
    {
      CommandName = commandName;
      this.StringValue = StringValue;
      // A numeric text is the stored number too, so a later Value change rewrites it.
      int.TryParse( StringValue, out _value );
    }

    /// <summary>
    /// for copying the values from one instance to another when 
    /// passed by reference
    /// </summary>
    public void CopyFrom( IDigitoolCommand arg )
    {
      DigitoolDualStringCommand obj = ( arg as DigitoolDualStringCommand );
      _value = obj._value;
      StringValue = obj.StringValue;
      CommandName = obj.CommandName;
    }
    #endregion
  }
}
