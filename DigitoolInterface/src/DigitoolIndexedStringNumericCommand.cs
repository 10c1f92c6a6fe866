namespace DigitoolInterface
{
  using System;
  using System.Linq;
  using System.Text;

  /// <summary>
  /// Holds a command of the form "NAME index value%". Value is kept within short range.
  /// </summary>
  [Serializable]
  public class DigitoolIndexedStringNumericCommand : IStringCommand, IStringValue
  {
    #region Command Fields
    private string commandName;
    public string StringValue { get { return commandName; } set { commandName = value; } }

    public int index { get; private set; }

    private int value;
    public int Value
    {
      get { return value; }
      // The cast to short wraps out of range input. For example 40000 is stored as -25536.
      set { this.value = ( short )value; }
    } 
    #endregion

    /// <summary>
    /// A replaceable serializer, so callers can change the wire format. Every constructor sets it
    /// to defaultAsBuffer, so asBuffer has a target unless a caller assigns null.
    /// </summary>
    public Func<byte[]> convertToBuffer;

    public IDigitoolCommand ReturnCopy()
    {
      return new DigitoolIndexedStringNumericCommand( this );
    }

    #region as Buffer Conversion
    /// <summary>
    /// string buffer of the command and properties
    /// it follows then, that this return string is critacal in formatting
    /// the strings AS THEY WOULD BE RECEIVED FROM THE HARDWARE
    /// and must be fully tested to work correctly
    /// </summary>
    private byte[] defaultAsBuffer()
    {
      // Produces, for example, "SENSITIVITY 3 -10%". fromBuffer splits this same layout back into
      // its parts.
      var str = commandName + " " + index.ToString() + " " + value.ToString() + "%";
      var r = Encoding.ASCII.GetBytes( str );
      return r;
    }

    /// <summary>
    /// string buffer of the command and properties
    /// it follows then, that this return string is critacal in formatting
    /// the strings AS THEY WOULD BE RECEIVED FROM THE HARDWARE
    /// and must be fully tested to work correctly
    /// </summary>
    public byte[] asBuffer()
    {
      return convertToBuffer();
    }
    #endregion

    #region Commands
    /// <summary>
    /// command strings must have the same companion strings
    /// and must be located at the same index, with the same value
    /// </summary>
    public bool Matches( IDigitoolCommand arg )
    {
      // All three fields must be equal, and the name comparison is case sensitive.
      return ( ( arg is DigitoolIndexedStringNumericCommand ) &&
              ( ( arg as DigitoolIndexedStringNumericCommand ).value == value ) &&
              ( ( arg as DigitoolIndexedStringNumericCommand ).index == index ) &&
              ( ( arg as DigitoolIndexedStringNumericCommand ).commandName == commandName ) );
    }

    /// <summary>
    /// users may use this method to check if two commands are the 
    /// same when companion string is provided and a specific (perhaps wildcard) index channel
    /// variance in values is ignored
    /// </summary>
    public bool MatchesIgnoreValue( IDigitoolCommand arg )
    {
      return ( ( arg is DigitoolIndexedStringNumericCommand ) &&
              ( ( arg as DigitoolIndexedStringNumericCommand ).index == index ) &&
              ( ( arg as DigitoolIndexedStringNumericCommand ).commandName == commandName ) );
    }

    /// <summary>
    /// users may use this method to check if two commands are the 
    /// same when a companion string is given, variance in the index channel and values are ignored
    /// </summary>
    public bool MatchesIgnoreValueAndChannel( IDigitoolCommand arg )
    {
      return ( ( arg is DigitoolIndexedStringNumericCommand ) &&
              ( ( arg as DigitoolIndexedStringNumericCommand ).commandName == commandName ) );
    }

    /// <summary>
    /// determine the variant size of this object
    /// </summary>
    public uint sizeBytes()
    {
      // The size is the length of the formatted buffer, so it changes with the digit count of
      // index and value.
      return ( uint )asBuffer().Length;
    }

    /// <summary>
    /// users may instanciate the IDigitoolCommand object with either a copy
    /// or a fresh instance
    /// </summary>
    public DigitoolIndexedStringNumericCommand( IDigitoolCommand arg )
    {
      // CopyFrom runs before convertToBuffer is set, and it expects a non null argument of this
      // same type.
      CopyFrom( arg );
      convertToBuffer = defaultAsBuffer;
    }

    /// users may instanciate the IDigitoolCommand object with either a copy
    /// or a fresh instance
    /// </summary>
    public DigitoolIndexedStringNumericCommand()
    {
      convertToBuffer = defaultAsBuffer;
    }
    public DigitoolIndexedStringNumericCommand( string str, int channel, int value = 0 )
    {
      commandName = str;
      index = channel;
      Value = value;
      convertToBuffer = defaultAsBuffer;
    }

    /// <summary>
    /// for copying the values from one instance to another when 
    /// passed by reference
    /// </summary>
    public void CopyFrom( IDigitoolCommand arg )
    {
      // If arg is null or another type, obj is null and the next line throws
      // NullReferenceException.
      DigitoolIndexedStringNumericCommand obj = ( arg as DigitoolIndexedStringNumericCommand );
      index = obj.index;
      commandName = obj.commandName;
      value = obj.value;
    }

    /// <summary>
    /// developer is responsible for formatting the string correctly
    /// </summary>
    public void fromBuffer( byte[] buffer )
    {
      try
      {
        string responseIpc = Encoding.ASCII.GetString( buffer, 0, buffer.Length );
        var split = responseIpc.Split( new[] { '\0', '%', ' ' } );
        commandName = split[0];
        index = Int32.Parse( split[1] );
        // This assigns the field directly and skips the short cast in the setter. Any parse
        // failure is swallowed, leaving the fields assigned so far and the defaults for the rest.
        value = Int32.Parse( split[2] );
      }
      catch
      {
      }
    }
    #endregion
  }
}
