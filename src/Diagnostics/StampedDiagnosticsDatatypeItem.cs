/*
 * Wraps a protobuf diagnostics message together with its timestamp, item id and plugin identity,
 * and converts between the serialized IDiagnosticsDatatypeItem form and a deserialized in-memory
 * form. The generic record parses the blob into a message type T known at compile time, while the
 * non-generic record takes the message type as a runtime Type. Both serialize back by calling
 * ToByteArray on the message and filling a new DiagnosticsDatatypeItem. Equality, hashing and
 * member printing all defer to the StampedDatatypeItem base, and each record reports its own type
 * as its EqualityContract.
 */
namespace Torritix.TechHub.Diagnostics
{
  using System;
  using Google.Protobuf;
  using Torritix.TechHub.Common;
  using Torritix.TechHub.Common.PluginInterfaces;
  using Torritix.TechHub.Common.Utilities.Extensions;
  using Torritix.TechHub.Sdk.BaseClientSdk;
  using Torritix.TechHub.Sdk.Common.Identifiers;

  /// <summary>
  /// The constraint requires T to be a concrete protobuf message class with a parameterless
  /// constructor, so the blob can be deserialized straight into T.
  /// </summary>
  public record StampedDiagnosticsDatatypeItem<T> : StampedDatatypeItem<T>
        where T : class, IMessage<T>, new()
  {

    public StampedDiagnosticsDatatypeItem(DateTimeOffset 	Timestamp,
                                          ItemId                     ItemId,
                                          T                          Value,
                                          Guid                  PluginId,
                                          Version               PluginVersion )
      : base(  Timestamp, ItemId, Value, PluginId, PluginVersion  )
    {
    }

    protected override Type EqualityContract => typeof( StampedDiagnosticsDatatypeItem<T> );

    /// <summary>
    /// The blob is parsed at construction, so a built instance always holds a live T rather than
    /// raw bytes.
    /// </summary>
    public StampedDiagnosticsDatatypeItem( IDiagnosticsDatatypeItem item )
       : this(  item.Timestamp, item.ItemId, item.Deserialize<T>(), item.PluginId, item.PluginVersion )
    {
    }

    //
    // Copy Constructor
    //
    public StampedDiagnosticsDatatypeItem( StampedDiagnosticsDatatypeItem item )
       : this(  item.Timestamp, item.ItemId, (T)item.Value, item.PluginId, item.PluginVersion )
    {
    }

    /// <summary>
    /// Inverse of the IDiagnosticsDatatypeItem constructor: the blob is rebuilt from the current
    /// Value on each call instead of reusing any earlier bytes.
    /// </summary>
    public IDiagnosticsDatatypeItem ToCollectionDatatypeItem()
    {
      return new DiagnosticsDatatypeItem()
                    {
                      ItemId         = this.ItemId,
                      Timestamp      = this.Timestamp,
                      SerializedBlob = this.Value.ToByteArray(),
                      PluginId       =this.PluginId,
                      PluginVersion  = PluginVersion
                    };
    }

    /// <summary>
    /// Follows the record printing format with the name written without its type argument, so an
    /// instance whose PrintMembers writes nothing prints as "StampedDiagnosticsDatatypeItem { }".
    /// </summary>
    public override string ToString()
    {
      var sb = new System.Text.StringBuilder();
      sb.Append( "StampedDiagnosticsDatatypeItem" );
      sb.Append( " { " );
      // The extra space is added only when members were written, giving "{ A = 1 }" rather than "{
      // A = 1}".
      if( PrintMembers( sb ) )
      {
        sb.Append( ' ' );
      }
      sb.Append( '}' );

      return sb.ToString();
    }

    protected override bool PrintMembers( System.Text.StringBuilder builder )
    {
      return base.PrintMembers( builder );
    }

    public override int GetHashCode() => base.GetHashCode();

    /// <summary>
    /// Returns true at once for the same instance and otherwise leaves the comparison wholly to the
    /// base.
    /// </summary>
    public virtual bool Equals( StampedDiagnosticsDatatypeItem<T>? other ) => ReferenceEquals( this, other ) || base.Equals( other );

    /// <summary>
    /// Protected copy constructor used by record with-expressions; it passes the original straight
    /// to the base.
    /// </summary>
    protected StampedDiagnosticsDatatypeItem( StampedDiagnosticsDatatypeItem<T> original ) : base( original )
    {
    }

    /// <summary>
    /// Outputs follow the primary constructor's parameter order, so positional patterns and
    /// deconstruction use that same order.
    /// </summary>
    public void Deconstruct(  out DateTimeOffset 	Timestamp,
                              out ItemId                ItemId,
                              out T                     Value,
                              out Guid             PluginId,
                              out Version          PluginVersion )
    {
      Timestamp     = this.Timestamp;
      ItemId        = this.ItemId;
      Value         = this.Value;
      PluginId      = this.PluginId;
      PluginVersion = this.PluginVersion;
    }
  }

  /// <summary>
  /// Non-generic counterpart for callers that only know the message type at runtime; Value is held
  /// as a plain IMessage.
  /// </summary>
  public record StampedDiagnosticsDatatypeItem : StampedDatatypeItem, IEquatable<StampedDiagnosticsDatatypeItem>
  {
    public StampedDiagnosticsDatatypeItem(DateTimeOffset 	Timestamp,
                                          ItemId                     ItemId,
                                          IMessage                   Value,
                                          Guid                  PluginId,
                                          Version               PluginVersion )
      : base(  Timestamp, ItemId, Value, PluginId, PluginVersion  )
    {
    }

    protected override Type EqualityContract => typeof( StampedDiagnosticsDatatypeItem );

    /// <summary>
    /// The Type argument selects which message type the blob is parsed into.
    /// </summary>
    public StampedDiagnosticsDatatypeItem( IDiagnosticsDatatypeItem item, Type t )
       : this(  item.Timestamp, item.ItemId, item.Deserialize( t ), item.PluginId, item.PluginVersion )
    {
    }

    /// <summary>
    /// Does the same work as ToCollectionDatatypeItem on the generic record, under a different
    /// name.
    /// </summary>
    public IDiagnosticsDatatypeItem ToDiagnosticsDatatypeItem()
    {
      return new DiagnosticsDatatypeItem()
                    {
                      ItemId         = this.ItemId,
                      Timestamp      = this.Timestamp,
                      SerializedBlob = this.Value.ToByteArray(),
                      PluginId       =this.PluginId,
                      PluginVersion  = PluginVersion
                    };
    }

    public override string ToString()
    {
      var sb = new System.Text.StringBuilder();
      sb.Append( "StampedDiagnosticsDatatypeItem" );
      sb.Append( " { " );
      if( PrintMembers( sb ) )
      {
        sb.Append( ' ' );
      }
      sb.Append( '}' );

      return sb.ToString();
    }

    protected override bool PrintMembers( System.Text.StringBuilder builder )
    {
      return base.PrintMembers( builder );
    }

    public override int GetHashCode() => base.GetHashCode();

    public virtual bool Equals( StampedDiagnosticsDatatypeItem? other ) => ReferenceEquals( this, other ) || base.Equals( other );

    protected StampedDiagnosticsDatatypeItem( StampedDiagnosticsDatatypeItem original ) : base( original )
    {
    }

    /// <summary>
    /// Value comes out as IMessage, so callers must cast it to the concrete message type before
    /// using its fields.
    /// </summary>
    public void Deconstruct(  out DateTimeOffset 	Timestamp,
                              out ItemId                ItemId,
                              out IMessage              Value,
                              out Guid             PluginId,
                              out Version          PluginVersion )
    {
      Timestamp     = this.Timestamp;
      ItemId        = this.ItemId;
      Value         = this.Value;
      PluginId      = this.PluginId;
      PluginVersion = this.PluginVersion;
    }
  }
}
