namespace DigitoolInterface
{
  using System;
  using System.Linq;
  using System.Text;

  /// <summary>
  /// Holds "NAME index%", for commands such as LOADP and SAVEP. The name is kept in StringValue.
  /// </summary>
  [Serializable]
  public class DigitoolIndexedStringCommandNoArgument : IStringCommand, IStringValue
  {
    #region Command Fields
    public string StringValue { get; set; }

    int index;
    public void fromBuffer( byte[] buffer )
    {
      try
      {
        string responseIpc = Encoding.ASCII.GetString( buffer, 0, buffer.Length );
        var split = responseIpc.Split( new[] { '\0', '%', ' ' } );
        StringValue = split[0];
        // A missing or non numeric index is swallowed, and the field keeps its previous value.
        index = Int32.Parse( split[1] );
      }
      catch
      {
      }
    }

    public int Value
    {
      get { return 0; }
      set { }
    } 
    #endregion

    #region as Buffer Conversion
    /// <summary>
    /// string buffer of the command and properties
    /// it follows then, that this return string is critacal in formatting
    /// the strings AS THEY WOULD BE RECEIVED FROM THE HARDWARE
    /// and must be fully tested to work correctly
    /// </summary>
    public byte[] asBuffer()
    {
      // Produces, for example, "LOADP 3%".
      var str = StringValue + " " + index.ToString() + "%";
      var r = Encoding.ASCII.GetBytes( str );
      return r;
    }
    #endregion

    #region Commands
    /// <summary>
    /// command strings must have the same companion strings
    /// and must be located at the same index
    /// variants in the index value are ignored
    /// </summary>
    public bool Matches( IDigitoolCommand arg )
    {
      // This type has no value, so a full match is the same as ignoring the value.
      return MatchesIgnoreValue( arg );
    }

    /// <summary>
    /// users may use this method to check if two commands are the 
    /// same when companion string is provided and a specific (perhaps wildcard) index channel
    /// variance in values is ignored
    /// </summary>
    public bool MatchesIgnoreValue( IDigitoolCommand arg )
    {
      return ( ( arg is DigitoolIndexedStringCommandNoArgument ) &&
              ( ( arg as DigitoolIndexedStringCommandNoArgument ).index == index ) &&
              ( ( arg as DigitoolIndexedStringCommandNoArgument ).StringValue == StringValue ) );
    }

    /// <summary>
    /// users may use this method to check if two commands are the 
    /// same when a companion string is given, variance in the index channel and values are ignored
    /// </summary>
    public bool MatchesIgnoreValueAndChannel( IDigitoolCommand arg )
    {
      return ( ( arg is DigitoolIndexedStringCommandNoArgument ) &&
              ( ( arg as DigitoolIndexedStringCommandNoArgument ).StringValue == StringValue ) );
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
    public DigitoolIndexedStringCommandNoArgument( IDigitoolCommand arg )
    {
      CopyFrom( arg );
    }

    /// users may instanciate the IDigitoolCommand object with either a copy
    /// or a fresh instance
    /// </summary>
    public DigitoolIndexedStringCommandNoArgument()
    {
    }
    public DigitoolIndexedStringCommandNoArgument( string str, int channel )
    {
      StringValue = str;
      index = channel;
    }

    /// <summary>
    /// for copying the values from one instance to another when 
    /// passed by reference
    /// </summary>
    public void CopyFrom( IDigitoolCommand arg )
    {
      // A null argument or one of another type throws on the next line.
      DigitoolIndexedStringCommandNoArgument obj = ( arg as DigitoolIndexedStringCommandNoArgument );
      index = obj.index;
      StringValue = obj.StringValue;
    }

    public IDigitoolCommand ReturnCopy()
    {
      return new DigitoolIndexedStringCommandNoArgument( this );
    }
    #endregion
  }
}
