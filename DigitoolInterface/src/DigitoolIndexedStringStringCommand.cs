namespace DigitoolInterface
{
  using System;
  using System.Linq;
  using System.Text;

  /// <summary>
  /// Holds "NAME index text%", used for names such as INPUTNAME and PNAME.
  /// </summary>
  [Serializable]
  public class DigitoolIndexedStringStringCommand : IStringCommand, IStringValue
  {
    #region Command Fields
    private string commandName;
    public string StringValue { get; set; }

    int index;

    public void fromBuffer( byte[] buffer )
    {
      try
      {
        string responseIpc = Encoding.ASCII.GetString( buffer, 0, buffer.Length );
        // The text ends at the first '\0' or '%', and only the first two spaces separate, so text
        // containing spaces survives.
        var split = responseIpc.Split( new[] { '\0', '%' } )[0].Split( new[] { ' ' }, 3 );
        commandName = split[0];
        index = Int32.Parse( split[1] );
        StringValue = split[2];
      }
      catch
      {
        // On any failure StringValue becomes empty, but commandName and index keep whatever was
        // already assigned.
        StringValue = "";
      }
    }

    public int Value
    {
      // This type has no numeric value. Reads return 0 and writes are ignored.
      get { return 0; }
      set { }
    } 
    #endregion

    public IDigitoolCommand ReturnCopy()
    {
      return new DigitoolIndexedStringStringCommand( this );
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
      // Produces, for example, "INPUTNAME 4 Mic 1%".
      var str = commandName + " " + index.ToString() + " " + StringValue + "%";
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
      // The text, index and name must all be equal, and the comparisons are case sensitive.
      return ( ( arg is DigitoolIndexedStringStringCommand ) &&
              ( ( arg as DigitoolIndexedStringStringCommand ).StringValue == StringValue ) &&
              ( ( arg as DigitoolIndexedStringStringCommand ).index == index ) &&
              ( ( arg as DigitoolIndexedStringStringCommand ).commandName == commandName ) );
    }

    /// <summary>
    /// users may use this method to check if two commands are the 
    /// same when companion string is provided and a specific (perhaps wildcard) index channel
    /// variance in values is ignored
    /// </summary>
    public bool MatchesIgnoreValue( IDigitoolCommand arg )
    {
      return ( ( arg is DigitoolIndexedStringStringCommand ) &&
              ( ( arg as DigitoolIndexedStringStringCommand ).index == index ) &&
              ( ( arg as DigitoolIndexedStringStringCommand ).commandName == commandName ) );
    }

    /// <summary>
    /// users may use this method to check if two commands are the 
    /// same when a companion string is given, variance in the index channel and values are ignored
    /// </summary>
    public bool MatchesIgnoreValueAndChannel( IDigitoolCommand arg )
    {
      return ( ( arg is DigitoolIndexedStringStringCommand ) &&
              ( ( arg as DigitoolIndexedStringStringCommand ).commandName == commandName ) );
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
    public DigitoolIndexedStringStringCommand( IDigitoolCommand arg )
    {
      CopyFrom( arg );
    }

    /// users may instanciate the IDigitoolCommand object with either a copy
    /// or a fresh instance
    /// </summary>
    public DigitoolIndexedStringStringCommand()
    {
    }
    public DigitoolIndexedStringStringCommand( string commandName, int index, string val )
    {
      this.commandName = commandName;
      this.index = index;
      StringValue = val;
    }

    /// <summary>
    /// for copying the values from one instance to another when 
    /// passed by reference
    /// </summary>
    public void CopyFrom( IDigitoolCommand arg )
    {
      // A null argument or one of a different type makes obj null and throws on the next line.
      DigitoolIndexedStringStringCommand obj = ( arg as DigitoolIndexedStringStringCommand );
      index = obj.index;
      commandName = obj.commandName;
      StringValue = obj.StringValue;
    }
    #endregion
  }
}
