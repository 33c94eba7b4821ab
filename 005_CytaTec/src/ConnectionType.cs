/*
 * Maps ConnectionType's two members to fixed protobuf names and numeric wire values.
 */
using System;

[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"ConnectionType")]
public enum ConnectionType
{
		
	[global::ProtoBuf.ProtoEnum(Name=@"Connection", Value=0)]
	Connection = 0,
		
	[global::ProtoBuf.ProtoEnum(Name=@"ModifyNode", Value=1)]
	ModifyNode = 1
}
