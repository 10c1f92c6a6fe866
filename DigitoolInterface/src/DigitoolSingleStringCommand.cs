namespace DigitoolInterface
{
  using System;
  using System.Linq;
  using System.Text;

  /// <summary>
  /// Holds a whole response as one string, for commands such as LOCK or VERSION.
  /// </summary>
  [Serializable]
  public class DigitoolSingleStringCommand : IStringCommand, IStringValue
  {
    #region Command Fields
    public string StringValue { get; set; }

    public void fromBuffer( byte[] buffer )
    {
      try
      {
        // The text ends at the first '%' or '\0', so the terminator and padding are not kept.
        StringValue = Encoding.ASCII.GetString( buffer, 0, buffer.Length ).Split( new[] { '\0', '%' } )[0];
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

    public IDigitoolCommand ReturnCopy()
    {
      return new DigitoolSingleStringCommand( this );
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
      // A '%' is always appended. A StringValue that already ends in '%' would be written with
      // two.
      var str = StringValue + "%";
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
      // All three match levels compare only StringValue, because this type has no index or value.
      return ( ( arg is DigitoolSingleStringCommand ) &&
              ( ( arg as DigitoolSingleStringCommand ).StringValue == StringValue ) );
    }

    /// <summary>
    /// users may use this method to check if two commands are the 
    /// same when companion string is provided and a specific (perhaps wildcard) index channel
    /// variance in values is ignored
    /// </summary>
    public bool MatchesIgnoreValue( IDigitoolCommand arg )
    {
      return ( ( arg is DigitoolSingleStringCommand ) &&
              ( ( arg as DigitoolSingleStringCommand ).StringValue == StringValue ) );
    }

    /// <summary>
    /// users may use this method to check if two commands are the 
    /// same when a companion string is given, variance in the index channel and values are ignored
    /// </summary>
    public bool MatchesIgnoreValueAndChannel( IDigitoolCommand arg )
    {
      return ( ( arg is DigitoolSingleStringCommand ) &&
              ( ( arg as DigitoolSingleStringCommand ).StringValue == StringValue ) );
    }

    /// <summary>
    /// determine the variant size of this object
    /// </summary>
    public uint sizeBytes()
    {
      // This is the string length plus one byte for the terminator.
      return ( uint )asBuffer().Length;
    }

    /// <summary>
    /// users may instanciate the IDigitoolCommand object with either a copy
    /// or a fresh instance
    /// </summary>
    public DigitoolSingleStringCommand( IDigitoolCommand arg )
    {
      CopyFrom( arg );
    }

    /// users may instanciate the IDigitoolCommand object with either a copy
    /// or a fresh instance
    /// </summary>
    public DigitoolSingleStringCommand()
    {
    }
    public DigitoolSingleStringCommand( string StringValue )
    {
      this.StringValue = StringValue;
    }

    /// <summary>
    /// for copying the values from one instance to another when 
    /// passed by reference
    /// </summary>
    public void CopyFrom( IDigitoolCommand arg )
    {
      // A null argument or one of a different type throws NullReferenceException on the next line.
      DigitoolSingleStringCommand obj = ( arg as DigitoolSingleStringCommand );
      StringValue = obj.StringValue;
    }
    #endregion
  }
}
