/*
 * Converts every network message and nested data type the program sends to and from Mirror's byte
 * stream. Each type has a Write method, which appends its fields to a NetworkWriter, and a Read
 * method, which pulls the same fields back from a NetworkReader in the same order. Readers and
 * writers call each other for nested objects, enums and collections. InitReadWriters stores all
 * these methods in Mirror's static Writer<T>.write and Reader<T>.read slots at startup. The list
 * and array helpers reach their element types only through those slots, so every element type must
 * be registered before any collection of it is sent or received.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using UnityEngine;
using Mirror;

namespace Mirror
{
    /// <summary>
    /// Holds no state of its own, since every member is static; the only shared state it touches is
    /// the Writer&lt;T&gt; and Reader&lt;T&gt; slots filled in InitReadWriters. Every Read/Write
    /// pair must stay symmetric: the reader has to consume exactly the types, in exactly the order,
    /// that the writer produced. After the first mismatch, every later field is decoded from the
    /// wrong bytes, usually with no error.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public static class GeneratedNetworkCode
    {
        /// <summary>
        /// ReadyMessage carries no fields on the wire, so nothing is read and the reader's position
        /// stays where it was; the result is simply the type's default value.
        /// </summary>
        public static ReadyMessage ReadReadyMessage(NetworkReader reader)
        {
            return default;
        }

        /// <summary>
        /// Writes nothing, matching ReadReadyMessage, which reads nothing. If a field were added
        /// here without the same read there, those bytes would be left in the stream and read as
        /// the start of whatever follows.
        /// </summary>
        public static void WriteReadyMessage(NetworkWriter writer, ReadyMessage value)
        {
        }

        /// <summary>
        /// Same empty layout as ReadyMessage: returns the default value without advancing the
        /// reader.
        /// </summary>
        public static NotReadyMessage ReadNotReadyMessage(NetworkReader reader)
        {
            return default;
        }

        /// <summary>
        /// Empty on the wire; the counterpart of ReadNotReadyMessage, which consumes no bytes.
        /// </summary>
        public static void WriteNotReadyMessage(NetworkWriter writer, NotReadyMessage value)
        {
        }

        /// <summary>
        /// AddPlayerMessage has no serialized fields here, so reading it only yields the default
        /// value and consumes nothing.
        /// </summary>
        public static AddPlayerMessage ReadAddPlayerMessage(NetworkReader reader)
        {
            return default;
        }

        /// <summary>
        /// Writes no bytes; ReadAddPlayerMessage depends on that by reading none.
        /// </summary>
        public static void WriteAddPlayerMessage(NetworkWriter writer, AddPlayerMessage value)
        {
        }

        /// <summary>
        /// Object initializer members are evaluated in textual order, so the reads run string, then
        /// scene operation, then bool. That is exactly the order WriteSceneMessage emits them, and
        /// reordering these initializer lines would change the wire order on the reading side only.
        /// </summary>
        public static SceneMessage ReadSceneMessage(NetworkReader reader)
        {
            return new SceneMessage
            {
                sceneName = reader.ReadString(),
                sceneOperation = ReadSceneOperation(reader),
                customHandling = reader.ReadBool()
            };
        }

        /// <summary>
        /// The operation crosses the wire as a single byte. The cast back accepts any byte, so an
        /// unexpected byte produces an enum value with no named member rather than an exception.
        /// </summary>
        public static SceneOperation ReadSceneOperation(NetworkReader reader)
        {
            return (SceneOperation)reader.ReadByte();
        }

        /// <summary>
        /// Order is sceneName, sceneOperation (one byte through WriteSceneOperation), then
        /// customHandling. For example, a message with customHandling set to true ends with a true
        /// bool after the operation byte.
        /// </summary>
        public static void WriteSceneMessage(NetworkWriter writer, SceneMessage value)
        {
            writer.WriteString(value.sceneName);
            WriteSceneOperation(writer, value.sceneOperation);
            writer.WriteBool(value.customHandling);
        }

        /// <summary>
        /// Narrows the enum to a byte, so only underlying values from 0 through 255 come back
        /// unchanged through ReadSceneOperation.
        /// </summary>
        public static void WriteSceneOperation(NetworkWriter writer, SceneOperation value)
        {
            writer.WriteByte((byte)value);
        }

        /// <summary>
        /// Reads four fields in order: uint netId, int componentIndex, int functionHash, then a
        /// length-prefixed payload. The payload is an ArraySegment, which is a view over an array
        /// rather than a standalone byte[]. Code that keeps the payload after handling the message
        /// depends on that underlying array staying unchanged.
        /// </summary>
        public static CommandMessage ReadCommandMessage(NetworkReader reader)
        {
            return new CommandMessage
            {
                netId = reader.ReadUInt(),
                componentIndex = reader.ReadInt(),
                functionHash = reader.ReadInt(),
                payload = reader.ReadBytesAndSizeSegment()
            };
        }

        /// <summary>
        /// Mirror image of ReadCommandMessage. RpcMessage uses the same four-field layout through
        /// its own pair of methods, so changing one pair leaves the other untouched.
        /// </summary>
        public static void WriteCommandMessage(NetworkWriter writer, CommandMessage value)
        {
            writer.WriteUInt(value.netId);
            writer.WriteInt(value.componentIndex);
            writer.WriteInt(value.functionHash);
            writer.WriteBytesAndSizeSegment(value.payload);
        }

        /// <summary>
        /// Same layout as CommandMessage: netId, componentIndex, functionHash, then the payload
        /// segment.
        /// </summary>
        public static RpcMessage ReadRpcMessage(NetworkReader reader)
        {
            return new RpcMessage
            {
                netId = reader.ReadUInt(),
                componentIndex = reader.ReadInt(),
                functionHash = reader.ReadInt(),
                payload = reader.ReadBytesAndSizeSegment()
            };
        }

        /// <summary>
        /// Writes the four RpcMessage fields in the order ReadRpcMessage reads them back.
        /// </summary>
        public static void WriteRpcMessage(NetworkWriter writer, RpcMessage value)
        {
            writer.WriteUInt(value.netId);
            writer.WriteInt(value.componentIndex);
            writer.WriteInt(value.functionHash);
            writer.WriteBytesAndSizeSegment(value.payload);
        }

        /// <summary>
        /// Reads nine fields in order: netId, the two flags isLocalPlayer then isOwner, sceneId as
        /// ulong, assetId as Guid, position, rotation, scale, and last the payload segment. The two
        /// bools are adjacent, so swapping them on one side only would quietly exchange
        /// local-player and owner status without any decoding error.
        /// </summary>
        public static SpawnMessage ReadSpawnMessage(NetworkReader reader)
        {
            return new SpawnMessage
            {
                netId = reader.ReadUInt(),
                isLocalPlayer = reader.ReadBool(),
                isOwner = reader.ReadBool(),
                sceneId = reader.ReadULong(),
                assetId = reader.ReadGuid(),
                position = reader.ReadVector3(),
                rotation = reader.ReadQuaternion(),
                scale = reader.ReadVector3(),
                payload = reader.ReadBytesAndSizeSegment()
            };
        }

        /// <summary>
        /// Writes SpawnMessage in the nine-field order ReadSpawnMessage expects. Scale is a second
        /// Vector3 written after the quaternion, so position and scale go through the same Vector3
        /// writer and are told apart only by their position in the sequence.
        /// </summary>
        public static void WriteSpawnMessage(NetworkWriter writer, SpawnMessage value)
        {
            writer.WriteUInt(value.netId);
            writer.WriteBool(value.isLocalPlayer);
            writer.WriteBool(value.isOwner);
            writer.WriteULong(value.sceneId);
            writer.WriteGuid(value.assetId);
            writer.WriteVector3(value.position);
            writer.WriteQuaternion(value.rotation);
            writer.WriteVector3(value.scale);
            writer.WriteBytesAndSizeSegment(value.payload);
        }

        /// <summary>
        /// Fieldless message: returns the default value without reading.
        /// </summary>
        public static ObjectSpawnStartedMessage ReadObjectSpawnStartedMessage(NetworkReader reader)
        {
            return default;
        }

        /// <summary>
        /// Nothing to write; the reader consumes nothing in return.
        /// </summary>
        public static void WriteObjectSpawnStartedMessage(NetworkWriter writer, ObjectSpawnStartedMessage value)
        {
        }

        /// <summary>
        /// Fieldless message: default value, no bytes consumed.
        /// </summary>
        public static ObjectSpawnFinishedMessage ReadObjectSpawnFinishedMessage(NetworkReader reader)
        {
            return default;
        }

        /// <summary>
        /// Writes nothing, matching ReadObjectSpawnFinishedMessage.
        /// </summary>
        public static void WriteObjectSpawnFinishedMessage(NetworkWriter writer, ObjectSpawnFinishedMessage value)
        {
        }

        /// <summary>
        /// Only the uint netId is read.
        /// </summary>
        public static ObjectDestroyMessage ReadObjectDestroyMessage(NetworkReader reader)
        {
            return new ObjectDestroyMessage
            {
                netId = reader.ReadUInt()
            };
        }

        /// <summary>
        /// Writes one uint, which is all ReadObjectDestroyMessage reads.
        /// </summary>
        public static void WriteObjectDestroyMessage(NetworkWriter writer, ObjectDestroyMessage value)
        {
            writer.WriteUInt(value.netId);
        }

        /// <summary>
        /// Same single-netId layout as ObjectDestroyMessage, so nothing in these bytes tells the
        /// two message types apart.
        /// </summary>
        public static ObjectHideMessage ReadObjectHideMessage(NetworkReader reader)
        {
            return new ObjectHideMessage
            {
                netId = reader.ReadUInt()
            };
        }

        /// <summary>
        /// Writes just the netId.
        /// </summary>
        public static void WriteObjectHideMessage(NetworkWriter writer, ObjectHideMessage value)
        {
            writer.WriteUInt(value.netId);
        }

        /// <summary>
        /// Reads netId, then a payload segment that is an ArraySegment view, like the
        /// CommandMessage payload.
        /// </summary>
        public static EntityStateMessage ReadEntityStateMessage(NetworkReader reader)
        {
            return new EntityStateMessage
            {
                netId = reader.ReadUInt(),
                payload = reader.ReadBytesAndSizeSegment()
            };
        }

        /// <summary>
        /// Two fields, netId first and payload second, matching ReadEntityStateMessage.
        /// </summary>
        public static void WriteEntityStateMessage(NetworkWriter writer, EntityStateMessage value)
        {
            writer.WriteUInt(value.netId);
            writer.WriteBytesAndSizeSegment(value.payload);
        }

        /// <summary>
        /// A single double holding the clientTime.
        /// </summary>
        public static NetworkPingMessage ReadNetworkPingMessage(NetworkReader reader)
        {
            return new NetworkPingMessage
            {
                clientTime = reader.ReadDouble()
            };
        }

        /// <summary>
        /// Writes the double clientTime, the only field ReadNetworkPingMessage reads.
        /// </summary>
        public static void WriteNetworkPingMessage(NetworkWriter writer, NetworkPingMessage value)
        {
            writer.WriteDouble(value.clientTime);
        }

        /// <summary>
        /// Reads clientTime, then serverTime. Both are doubles, so swapping their order on one side
        /// would decode cleanly but exchange the two times.
        /// </summary>
        public static NetworkPongMessage ReadNetworkPongMessage(NetworkReader reader)
        {
            return new NetworkPongMessage
            {
                clientTime = reader.ReadDouble(),
                serverTime = reader.ReadDouble()
            };
        }

        /// <summary>
        /// Writes clientTime first, then serverTime, in the order ReadNetworkPongMessage reads
        /// them.
        /// </summary>
        public static void WriteNetworkPongMessage(NetworkWriter writer, NetworkPongMessage value)
        {
            writer.WriteDouble(value.clientTime);
            writer.WriteDouble(value.serverTime);
        }

        /// <summary>
        /// Wraps one VNetChatMessage. The inner reader returns null when the sender wrote a false
        /// presence flag, so Message can be null on arrival.
        /// </summary>
        public static global::MessageHandler_Chat.Message_ClientToServer_ChatMessage ReadMessage_ClientToServer_ChatMessage(NetworkReader reader)
        {
            return new global::MessageHandler_Chat.Message_ClientToServer_ChatMessage
            {
                Message = _Read_VNetChatMessage(reader)
            };
        }

        /// <summary>
        /// Object-typed values start with a bool presence flag. False means the writer had null and
        /// no fields follow, so returning at once leaves the reader positioned on the next field.
        /// When the flag is true, four fields follow in this order: Message string, SteamID ulong,
        /// Time long and Deleted bool.
        /// </summary>
        public static global::VNetChatMessage _Read_VNetChatMessage(NetworkReader reader)
        {
            if (!reader.ReadBool()) return null;
            global::VNetChatMessage obj = new global::VNetChatMessage();
            {
                obj.Message = reader.ReadString();
            }
            {
                obj.SteamID = reader.ReadULong();
            }
            {
                // Time is read as a signed long to match WriteLong on the writing side; reading
                // the same eight bytes as unsigned would give a different value for negative
                // times.
                obj.Time = reader.ReadLong();
            }
            {
                obj.Deleted = reader.ReadBool();
            }
            return obj;
        }

        /// <summary>
        /// Hands the whole body to _Write_VNetChatMessage, so a null Message costs a single false
        /// flag.
        /// </summary>
        public static void WriteMessage_ClientToServer_ChatMessage(NetworkWriter writer, global::MessageHandler_Chat.Message_ClientToServer_ChatMessage value)
        {
            _Write_VNetChatMessage(writer, value.Message);
        }

        /// <summary>
        /// Writes the presence flag and returns early on null. For example, a deleted message is
        /// sent as true, its text, SteamID, Time and finally true for Deleted, while a null message
        /// is sent as one false.
        /// </summary>
        public static void _Write_VNetChatMessage(NetworkWriter writer, global::VNetChatMessage value)
        {
            if (value == null) { writer.WriteBool(false); return; }
            writer.WriteBool(true);
            {
                writer.WriteString(value.Message);
            }
            {
                writer.WriteULong(value.SteamID);
            }
            {
                writer.WriteLong(value.Time);
            }
            {
                writer.WriteBool(value.Deleted);
            }
        }

        /// <summary>
        /// Messages is read through Mirror's ReadList, which reads each element with the
        /// Reader&lt;VNetChatMessage&gt;.read slot (set to _Read_VNetChatMessage in
        /// InitReadWriters). Each list entry therefore carries its own presence flag.
        /// </summary>
        public static global::MessageHandler_Chat.Message_ServerToClient_ChatMessage ReadMessage_ServerToClient_ChatMessage(NetworkReader reader)
        {
            return new global::MessageHandler_Chat.Message_ServerToClient_ChatMessage
            {
                Messages = ReadList_VNetChatMessage(reader)
            };
        }

        /// <summary>
        /// Its result depends on the element reader registered for VNetChatMessage in
        /// InitReadWriters, not on any code in this method.
        /// </summary>
        public static System.Collections.Generic.List<global::VNetChatMessage> ReadList_VNetChatMessage(NetworkReader reader) => reader.ReadList<global::VNetChatMessage>();

        /// <summary>
        /// The body is a single list; each element is written through the
        /// Writer&lt;VNetChatMessage&gt;.write slot.
        /// </summary>
        public static void WriteMessage_ServerToClient_ChatMessage(NetworkWriter writer, global::MessageHandler_Chat.Message_ServerToClient_ChatMessage value)
        {
            WriteList_VNetChatMessage(writer, value.Messages);
        }

        /// <summary>
        /// List writer that hands each element to the registered _Write_VNetChatMessage.
        /// </summary>
        public static void WriteList_VNetChatMessage(NetworkWriter writer, System.Collections.Generic.List<global::VNetChatMessage> value) => writer.WriteList<global::VNetChatMessage>(value);

        /// <summary>
        /// PlayerIDs is a ulong list, read element by element through the ulong reader registered
        /// in InitReadWriters.
        /// </summary>
        public static global::MessageHandler_CollabParticipantUpdate.Message_ServerToClient_Participants ReadMessage_ServerToClient_Participants(NetworkReader reader)
        {
            return new global::MessageHandler_CollabParticipantUpdate.Message_ServerToClient_Participants
            {
                PlayerIDs = ReadList_ulong(reader)
            };
        }

        /// <summary>
        /// Shared ulong list reader, used by the Participants, Order and server Ping messages and
        /// by the Users field of ItemPositionsUpdated. A change here affects all four layouts.
        /// </summary>
        public static System.Collections.Generic.List<ulong> ReadList_ulong(NetworkReader reader) => reader.ReadList<ulong>();

        /// <summary>
        /// Writes the single PlayerIDs list.
        /// </summary>
        public static void WriteMessage_ServerToClient_Participants(NetworkWriter writer, global::MessageHandler_CollabParticipantUpdate.Message_ServerToClient_Participants value)
        {
            WriteList_ulong(writer, value.PlayerIDs);
        }

        /// <summary>
        /// Shared ulong list writer, used by the same four message types as ReadList_ulong.
        /// </summary>
        public static void WriteList_ulong(NetworkWriter writer, System.Collections.Generic.List<ulong> value) => writer.WriteList<ulong>(value);

        /// <summary>
        /// CrossPin can arrive null if the sender wrote a false presence flag.
        /// </summary>
        public static global::MessageHandler_CrossPin.Message_ClientToServer_CrossPin ReadMessage_ClientToServer_CrossPin(NetworkReader reader)
        {
            return new global::MessageHandler_CrossPin.Message_ClientToServer_CrossPin
            {
                CrossPin = _Read_VNetCrossPinData(reader)
            };
        }

        /// <summary>
        /// After the presence flag come Sender and Receiver as ulongs, VNetItemID as int,
        /// ReceiverModelID as string, and PinData, a nested object with its own flag. A cross-pin
        /// without pin data therefore ends with one false, while a null cross-pin is a single false
        /// in total.
        /// </summary>
        public static global::MessageHandler_CrossPin.VNetCrossPinData _Read_VNetCrossPinData(NetworkReader reader)
        {
            if (!reader.ReadBool()) return null;
            global::MessageHandler_CrossPin.VNetCrossPinData obj = new global::MessageHandler_CrossPin.VNetCrossPinData();
            {
                obj.Sender = reader.ReadULong();
            }
            {
                obj.Receiver = reader.ReadULong();
            }
            {
                obj.VNetItemID = reader.ReadInt();
            }
            {
                obj.ReceiverModelID = reader.ReadString();
            }
            {
                // Read last because _Write_VNetCrossPinData writes PinData last; it consumes its
                // own flag before any of its nine fields.
                obj.PinData = _Read_VNetItemPinData(reader);
            }
            return obj;
        }

        /// <summary>
        /// Nine fields follow the presence flag. PinnedVertexIDs is a single string while
        /// PinnedVertexPositions is a Vector3 list with its own count, and nothing here checks that
        /// the two describe the same vertices.
        /// </summary>
        public static global::VNetItemPinData _Read_VNetItemPinData(NetworkReader reader)
        {
            if (!reader.ReadBool()) return null;
            global::VNetItemPinData obj = new global::VNetItemPinData();
            {
                obj.PinnedToSteamID = reader.ReadULong();
            }
            {
                obj.IsPinned = reader.ReadBool();
            }
            {
                obj.PinnedTo = reader.ReadString();
            }
            {
                obj.PinnedModel_InternalID = reader.ReadString();
            }
            {
                obj.PinnedVertexIDs = reader.ReadString();
            }
            {
                // The count comes from the stream, so the list holds as many Vector3 values as the
                // writer's list did. For example, three positions arrive as a count of three
                // followed by three Vector3 values.
                obj.PinnedVertexPositions = ReadList_UnityEngine_Vector3(reader);
            }
            {
                obj.PinnedVertexCenterOffset = reader.ReadVector3();
            }
            {
                obj.Size = reader.ReadFloat();
            }
            {
                obj.Rotation = reader.ReadFloat();
            }
            return obj;
        }

        /// <summary>
        /// Vector3 list reader; elements go through the Reader&lt;Vector3&gt;.read slot, set to
        /// NetworkReaderExtensions.ReadVector3 in InitReadWriters.
        /// </summary>
        public static System.Collections.Generic.List<UnityEngine.Vector3> ReadList_UnityEngine_Vector3(NetworkReader reader) => reader.ReadList<UnityEngine.Vector3>();

        /// <summary>
        /// The body is just the CrossPin object, including its presence flag.
        /// </summary>
        public static void WriteMessage_ClientToServer_CrossPin(NetworkWriter writer, global::MessageHandler_CrossPin.Message_ClientToServer_CrossPin value)
        {
            _Write_VNetCrossPinData(writer, value.CrossPin);
        }

        /// <summary>
        /// Mirrors _Read_VNetCrossPinData field for field: flag, two ulongs, int, string, then the
        /// nested pin data.
        /// </summary>
        public static void _Write_VNetCrossPinData(NetworkWriter writer, global::MessageHandler_CrossPin.VNetCrossPinData value)
        {
            if (value == null) { writer.WriteBool(false); return; }
            writer.WriteBool(true);
            {
                writer.WriteULong(value.Sender);
            }
            {
                writer.WriteULong(value.Receiver);
            }
            {
                writer.WriteInt(value.VNetItemID);
            }
            {
                writer.WriteString(value.ReceiverModelID);
            }
            {
                // Last field, written with its own presence flag by _Write_VNetItemPinData.
                _Write_VNetItemPinData(writer, value.PinData);
            }
        }

        /// <summary>
        /// Order is PinnedToSteamID, IsPinned, PinnedTo, PinnedModel_InternalID, PinnedVertexIDs,
        /// the Vector3 list, PinnedVertexCenterOffset, Size and Rotation. Size and Rotation are
        /// both floats, so swapping them on one side would go unnoticed at decode time.
        /// </summary>
        public static void _Write_VNetItemPinData(NetworkWriter writer, global::VNetItemPinData value)
        {
            if (value == null) { writer.WriteBool(false); return; }
            writer.WriteBool(true);
            {
                writer.WriteULong(value.PinnedToSteamID);
            }
            {
                writer.WriteBool(value.IsPinned);
            }
            {
                writer.WriteString(value.PinnedTo);
            }
            {
                writer.WriteString(value.PinnedModel_InternalID);
            }
            {
                writer.WriteString(value.PinnedVertexIDs);
            }
            {
                WriteList_UnityEngine_Vector3(writer, value.PinnedVertexPositions);
            }
            {
                writer.WriteVector3(value.PinnedVertexCenterOffset);
            }
            {
                writer.WriteFloat(value.Size);
            }
            {
                writer.WriteFloat(value.Rotation);
            }
        }

        /// <summary>
        /// Vector3 list writer; elements go through NetworkWriterExtensions.WriteVector3, as
        /// registered.
        /// </summary>
        public static void WriteList_UnityEngine_Vector3(NetworkWriter writer, System.Collections.Generic.List<UnityEngine.Vector3> value) => writer.WriteList<UnityEngine.Vector3>(value);

        /// <summary>
        /// Same body as the client-to-server cross-pin message. Both directions share
        /// _Read_VNetCrossPinData, so any change to the pin layout affects them together.
        /// </summary>
        public static global::MessageHandler_CrossPin.Message_ServerToClient_CrossPin ReadMessage_ServerToClient_CrossPin(NetworkReader reader)
        {
            return new global::MessageHandler_CrossPin.Message_ServerToClient_CrossPin
            {
                CrossPin = _Read_VNetCrossPinData(reader)
            };
        }

        /// <summary>
        /// Writes the shared cross-pin body through _Write_VNetCrossPinData.
        /// </summary>
        public static void WriteMessage_ServerToClient_CrossPin(NetworkWriter writer, global::MessageHandler_CrossPin.Message_ServerToClient_CrossPin value)
        {
            _Write_VNetCrossPinData(writer, value.CrossPin);
        }

        /// <summary>
        /// A single int.
        /// </summary>
        public static global::MessageHandler_FPS.Message_ServerToClient_FPS ReadMessage_ServerToClient_FPS(NetworkReader reader)
        {
            return new global::MessageHandler_FPS.Message_ServerToClient_FPS
            {
                FPS = reader.ReadInt()
            };
        }

        /// <summary>
        /// Writes FPS as a four-byte int, not the double used for VNetItemMetadata.FPS.
        /// </summary>
        public static void WriteMessage_ServerToClient_FPS(NetworkWriter writer, global::MessageHandler_FPS.Message_ServerToClient_FPS value)
        {
            writer.WriteInt(value.FPS);
        }

        /// <summary>
        /// Reads the Initial bool first, then the VNetItemMetadata list.
        /// </summary>
        public static global::MessageHandler_ItemLoaded.Message_ClientToServer_ItemLoadUpdate ReadMessage_ClientToServer_ItemLoadUpdate(NetworkReader reader)
        {
            return new global::MessageHandler_ItemLoaded.Message_ClientToServer_ItemLoadUpdate
            {
                Initial = reader.ReadBool(),
                Items = ReadList_VNetItemMetadata(reader)
            };
        }

        /// <summary>
        /// List reader for item metadata; each entry is read by _Read_VNetItemMetadata and has its
        /// own presence flag.
        /// </summary>
        public static System.Collections.Generic.List<global::VNetItemMetadata> ReadList_VNetItemMetadata(NetworkReader reader) => reader.ReadList<global::VNetItemMetadata>();

        /// <summary>
        /// Thirteen fields follow the presence flag. AssetType is an int-backed enum and SessionID
        /// a length-prefixed byte array. Position is a VNetItemPositionState, which has no presence
        /// flag of its own, though the PinData inside it does. Position comes last, so the whole
        /// position state ends each metadata entry.
        /// </summary>
        public static global::VNetItemMetadata _Read_VNetItemMetadata(NetworkReader reader)
        {
            if (!reader.ReadBool()) return null;
            global::VNetItemMetadata obj = new global::VNetItemMetadata();
            {
                obj.AssetType = _Read_VNetAssetType(reader);
            }
            {
                obj.SessionID = reader.ReadBytesAndSize();
            }
            {
                obj.Owner = reader.ReadULong();
            }
            {
                obj.FileOwner = reader.ReadULong();
            }
            {
                obj.ItemID = reader.ReadInt();
            }
            {
                obj.ItemDisplayName = reader.ReadString();
            }
            {
                obj.ItemFileName = reader.ReadString();
            }
            {
                obj.Live2DModelRel = reader.ReadString();
            }
            {
                obj.Loaded = reader.ReadBool();
            }
            {
                obj.Order = reader.ReadInt();
            }
            {
                obj.Censor = reader.ReadBool();
            }
            {
                // FPS is a double here, unlike the int FPS field of Message_ServerToClient_FPS, so
                // the two are not interchangeable on the wire.
                obj.FPS = reader.ReadDouble();
            }
            {
                obj.Position = _Read_VNetItemPositionState(reader);
            }
            return obj;
        }

        /// <summary>
        /// The enum is sent as a full int, so any int round-trips, including values with no named
        /// member.
        /// </summary>
        public static global::VNetAssetType _Read_VNetAssetType(NetworkReader reader)
        {
            return (global::VNetAssetType)reader.ReadInt();
        }

        /// <summary>
        /// There is no presence flag, so every position state always carries all twelve fields.
        /// PinData is read in the middle, between Dragging and Order, so its flag and fields sit
        /// inside the sequence rather than at the end.
        /// </summary>
        public static global::VNetItemPositionState _Read_VNetItemPositionState(NetworkReader reader)
        {
            return new global::VNetItemPositionState
            {
                Timestamp = reader.ReadFloat(),
                ItemID = reader.ReadInt(),
                Position = reader.ReadVector3(),
                Rotation = reader.ReadFloat(),
                Flipped = reader.ReadBool(),
                Pinned = reader.ReadBool(),
                Dragging = reader.ReadBool(),
                PinData = _Read_VNetItemPinData(reader),
                Order = reader.ReadInt(),
                WithinModelIDFront = reader.ReadString(),
                WithinModelIDBack = reader.ReadString(),
                ItemSplitID = reader.ReadString()
            };
        }

        /// <summary>
        /// Writes Initial before the list; ReadMessage_ClientToServer_ItemLoadUpdate depends on
        /// that order.
        /// </summary>
        public static void WriteMessage_ClientToServer_ItemLoadUpdate(NetworkWriter writer, global::MessageHandler_ItemLoaded.Message_ClientToServer_ItemLoadUpdate value)
        {
            writer.WriteBool(value.Initial);
            WriteList_VNetItemMetadata(writer, value.Items);
        }

        /// <summary>
        /// Writes the metadata list, handing each element to _Write_VNetItemMetadata.
        /// </summary>
        public static void WriteList_VNetItemMetadata(NetworkWriter writer, System.Collections.Generic.List<global::VNetItemMetadata> value) => writer.WriteList<global::VNetItemMetadata>(value);

        /// <summary>
        /// Writes the flag and the thirteen fields in the order _Read_VNetItemMetadata reads them.
        /// Null metadata costs one false, and non-null metadata ends with the full position state.
        /// </summary>
        public static void _Write_VNetItemMetadata(NetworkWriter writer, global::VNetItemMetadata value)
        {
            if (value == null) { writer.WriteBool(false); return; }
            writer.WriteBool(true);
            {
                _Write_VNetAssetType(writer, value.AssetType);
            }
            {
                writer.WriteBytesAndSize(value.SessionID);
            }
            {
                writer.WriteULong(value.Owner);
            }
            {
                writer.WriteULong(value.FileOwner);
            }
            {
                writer.WriteInt(value.ItemID);
            }
            {
                writer.WriteString(value.ItemDisplayName);
            }
            {
                writer.WriteString(value.ItemFileName);
            }
            {
                writer.WriteString(value.Live2DModelRel);
            }
            {
                writer.WriteBool(value.Loaded);
            }
            {
                writer.WriteInt(value.Order);
            }
            {
                writer.WriteBool(value.Censor);
            }
            {
                writer.WriteDouble(value.FPS);
            }
            {
                _Write_VNetItemPositionState(writer, value.Position);
            }
        }

        /// <summary>
        /// Widens the enum to an int, matching _Read_VNetAssetType.
        /// </summary>
        public static void _Write_VNetAssetType(NetworkWriter writer, global::VNetAssetType value)
        {
            writer.WriteInt((int)value);
        }

        /// <summary>
        /// Reads the fields of value directly and writes no presence flag. The twelve writes must
        /// stay in step with _Read_VNetItemPositionState, including PinData coming right after
        /// Dragging.
        /// </summary>
        public static void _Write_VNetItemPositionState(NetworkWriter writer, global::VNetItemPositionState value)
        {
            writer.WriteFloat(value.Timestamp);
            writer.WriteInt(value.ItemID);
            writer.WriteVector3(value.Position);
            writer.WriteFloat(value.Rotation);
            writer.WriteBool(value.Flipped);
            writer.WriteBool(value.Pinned);
            writer.WriteBool(value.Dragging);
            _Write_VNetItemPinData(writer, value.PinData);
            writer.WriteInt(value.Order);
            writer.WriteString(value.WithinModelIDFront);
            writer.WriteString(value.WithinModelIDBack);
            writer.WriteString(value.ItemSplitID);
        }

        /// <summary>
        /// Reads Owner as a ulong, then the item list.
        /// </summary>
        public static global::MessageHandler_ItemLoaded.Message_ServerToClient_FullParticipantItemStateUpdate ReadMessage_ServerToClient_FullParticipantItemStateUpdate(NetworkReader reader)
        {
            return new global::MessageHandler_ItemLoaded.Message_ServerToClient_FullParticipantItemStateUpdate
            {
                Owner = reader.ReadULong(),
                Items = ReadList_VNetItemMetadata(reader)
            };
        }

        /// <summary>
        /// Writes Owner, then the items, matching the reader.
        /// </summary>
        public static void WriteMessage_ServerToClient_FullParticipantItemStateUpdate(NetworkWriter writer, global::MessageHandler_ItemLoaded.Message_ServerToClient_FullParticipantItemStateUpdate value)
        {
            writer.WriteULong(value.Owner);
            WriteList_VNetItemMetadata(writer, value.Items);
        }

        /// <summary>
        /// A single metadata object, which may be null.
        /// </summary>
        public static global::MessageHandler_ItemLoaded.Message_ServerToClient_SingleItemLoadUpdate ReadMessage_ServerToClient_SingleItemLoadUpdate(NetworkReader reader)
        {
            return new global::MessageHandler_ItemLoaded.Message_ServerToClient_SingleItemLoadUpdate
            {
                Item = _Read_VNetItemMetadata(reader)
            };
        }

        /// <summary>
        /// Hands off to _Write_VNetItemMetadata, so a null Item is sent as one false flag.
        /// </summary>
        public static void WriteMessage_ServerToClient_SingleItemLoadUpdate(NetworkWriter writer, global::MessageHandler_ItemLoaded.Message_ServerToClient_SingleItemLoadUpdate value)
        {
            _Write_VNetItemMetadata(writer, value.Item);
        }

        /// <summary>
        /// Reads Owner, then VNetItemID.
        /// </summary>
        public static global::MessageHandler_ItemLoaded.Message_ClientToServer_RemoveItem ReadMessage_ClientToServer_RemoveItem(NetworkReader reader)
        {
            return new global::MessageHandler_ItemLoaded.Message_ClientToServer_RemoveItem
            {
                Owner = reader.ReadULong(),
                VNetItemID = reader.ReadInt()
            };
        }

        /// <summary>
        /// Same two-field layout as the server-to-client removal message.
        /// </summary>
        public static void WriteMessage_ClientToServer_RemoveItem(NetworkWriter writer, global::MessageHandler_ItemLoaded.Message_ClientToServer_RemoveItem value)
        {
            writer.WriteULong(value.Owner);
            writer.WriteInt(value.VNetItemID);
        }

        /// <summary>
        /// Identical layout to Message_ClientToServer_RemoveItem: Owner ulong, then VNetItemID int.
        /// </summary>
        public static global::MessageHandler_ItemLoaded.Message_ServerToClient_RemoveItem ReadMessage_ServerToClient_RemoveItem(NetworkReader reader)
        {
            return new global::MessageHandler_ItemLoaded.Message_ServerToClient_RemoveItem
            {
                Owner = reader.ReadULong(),
                VNetItemID = reader.ReadInt()
            };
        }

        /// <summary>
        /// Writes Owner, then VNetItemID.
        /// </summary>
        public static void WriteMessage_ServerToClient_RemoveItem(NetworkWriter writer, global::MessageHandler_ItemLoaded.Message_ServerToClient_RemoveItem value)
        {
            writer.WriteULong(value.Owner);
            writer.WriteInt(value.VNetItemID);
        }

        /// <summary>
        /// A single list of position states.
        /// </summary>
        public static global::MessageHandler_ItemPosition.Message_ClientToServer_ItemPosition ReadMessage_ClientToServer_ItemPosition(NetworkReader reader)
        {
            return new global::MessageHandler_ItemPosition.Message_ClientToServer_ItemPosition
            {
                ItemPositions = ReadList_VNetItemPositionState(reader)
            };
        }

        /// <summary>
        /// Elements are read through the Reader&lt;VNetItemPositionState&gt;.read slot, registered
        /// as _Read_VNetItemPositionState.
        /// </summary>
        public static System.Collections.Generic.List<global::VNetItemPositionState> ReadList_VNetItemPositionState(NetworkReader reader) => reader.ReadList<global::VNetItemPositionState>();

        /// <summary>
        /// Writes the ItemPositions list.
        /// </summary>
        public static void WriteMessage_ClientToServer_ItemPosition(NetworkWriter writer, global::MessageHandler_ItemPosition.Message_ClientToServer_ItemPosition value)
        {
            WriteList_VNetItemPositionState(writer, value.ItemPositions);
        }

        /// <summary>
        /// Elements are written through the registered _Write_VNetItemPositionState.
        /// </summary>
        public static void WriteList_VNetItemPositionState(NetworkWriter writer, System.Collections.Generic.List<global::VNetItemPositionState> value) => writer.WriteList<global::VNetItemPositionState>(value);

        /// <summary>
        /// Reads the Users list first, then a list of position-state lists. Each list carries its
        /// own count, and nothing here requires the two outer lists to be the same length.
        /// </summary>
        public static global::MessageHandler_ItemPosition.Message_ServerToClient_ItemPositionsUpdated ReadMessage_ServerToClient_ItemPositionsUpdated(NetworkReader reader)
        {
            return new global::MessageHandler_ItemPosition.Message_ServerToClient_ItemPositionsUpdated
            {
                Users = ReadList_ulong(reader),
                ItemPositions = ReadList_List_VNetItemPositionState(reader)
            };
        }

        /// <summary>
        /// Nested list: the outer ReadList reads each element through the
        /// Reader&lt;List&lt;VNetItemPositionState&gt;&gt;.read slot, which is
        /// ReadList_VNetItemPositionState. For example, two users with three and one positions
        /// arrive as an outer count of 2, then an inner count of 3 with three states, then an inner
        /// count of 1 with one state.
        /// </summary>
        public static System.Collections.Generic.List<System.Collections.Generic.List<global::VNetItemPositionState>> ReadList_List_VNetItemPositionState(NetworkReader reader) => reader.ReadList<System.Collections.Generic.List<global::VNetItemPositionState>>();

        /// <summary>
        /// Writes Users before ItemPositions, the order the reader expects.
        /// </summary>
        public static void WriteMessage_ServerToClient_ItemPositionsUpdated(NetworkWriter writer, global::MessageHandler_ItemPosition.Message_ServerToClient_ItemPositionsUpdated value)
        {
            WriteList_ulong(writer, value.Users);
            WriteList_List_VNetItemPositionState(writer, value.ItemPositions);
        }

        /// <summary>
        /// The outer writer hands each inner list to the registered
        /// WriteList_VNetItemPositionState.
        /// </summary>
        public static void WriteList_List_VNetItemPositionState(NetworkWriter writer, System.Collections.Generic.List<System.Collections.Generic.List<global::VNetItemPositionState>> value) => writer.WriteList<System.Collections.Generic.List<global::VNetItemPositionState>>(value);

        /// <summary>
        /// The body is a single share result, which may be null.
        /// </summary>
        public static global::MessageHandler_ItemUpdate.Message_ClientToServer_SharedAsset ReadMessage_ClientToServer_SharedAsset(NetworkReader reader)
        {
            return new global::MessageHandler_ItemUpdate.Message_ClientToServer_SharedAsset
            {
                SharedAsset = _Read_VNetAssetShareResult(reader)
            };
        }

        /// <summary>
        /// Fourteen fields follow the presence flag. FileCount is sent as its own int and Files as
        /// a separate list with its own count, so this code does not tie the two together. Files
        /// entries and the trailing DownloadState enum are read through their own helpers.
        /// </summary>
        public static global::VNetAssetShareResult _Read_VNetAssetShareResult(NetworkReader reader)
        {
            if (!reader.ReadBool()) return null;
            global::VNetAssetShareResult obj = new global::VNetAssetShareResult();
            {
                obj.AssetType = _Read_VNetAssetType(reader);
            }
            {
                obj.AssetName = reader.ReadString();
            }
            {
                obj.FileCount = reader.ReadInt();
            }
            {
                obj.SizeBytes = reader.ReadInt();
            }
            {
                // SizeMegaBytes is a separate float sent beside SizeBytes; neither is computed
                // from the other here.
                obj.SizeMegaBytes = reader.ReadFloat();
            }
            {
                obj.Success = reader.ReadBool();
            }
            {
                obj.Owner = reader.ReadULong();
            }
            {
                obj.FileOwner = reader.ReadULong();
            }
            {
                obj.SessionID = reader.ReadBytesAndSize();
            }
            {
                obj.AssetID = reader.ReadString();
            }
            {
                obj.AssetLoadID = reader.ReadString();
            }
            {
                obj.AssetRegion = reader.ReadInt();
            }
            {
                // Each VNetAssetFile entry is read by _Read_VNetAssetFile, with its own presence
                // flag.
                obj.Files = ReadList_VNetAssetFile(reader);
            }
            {
                obj.DownloadState = _Read_VNetAssetDownloadState(reader);
            }
            return obj;
        }

        /// <summary>
        /// List reader that relies on the registered _Read_VNetAssetFile.
        /// </summary>
        public static System.Collections.Generic.List<global::VNetAssetFile> ReadList_VNetAssetFile(NetworkReader reader) => reader.ReadList<global::VNetAssetFile>();

        /// <summary>
        /// After the flag come RelativeFilePath as a string, then five length-prefixed byte arrays
        /// in fixed order: FileID, SoundID, AESEncryptionKey, AESEncryptionIV and
        /// AESEncryptionSessionIV. All five have the same type, so reordering them on one side only
        /// would put bytes into the wrong field without any error.
        /// </summary>
        public static global::VNetAssetFile _Read_VNetAssetFile(NetworkReader reader)
        {
            if (!reader.ReadBool()) return null;
            global::VNetAssetFile obj = new global::VNetAssetFile();
            {
                obj.RelativeFilePath = reader.ReadString();
            }
            {
                obj.FileID = reader.ReadBytesAndSize();
            }
            {
                obj.SoundID = reader.ReadBytesAndSize();
            }
            {
                obj.AESEncryptionKey = reader.ReadBytesAndSize();
            }
            {
                obj.AESEncryptionIV = reader.ReadBytesAndSize();
            }
            {
                obj.AESEncryptionSessionIV = reader.ReadBytesAndSize();
            }
            return obj;
        }

        /// <summary>
        /// The enum is read from a full int, so any int value maps to some enum value.
        /// </summary>
        public static global::VNetAssetDownloadState _Read_VNetAssetDownloadState(NetworkReader reader)
        {
            return (global::VNetAssetDownloadState)reader.ReadInt();
        }

        /// <summary>
        /// Writes the share-result body through _Write_VNetAssetShareResult.
        /// </summary>
        public static void WriteMessage_ClientToServer_SharedAsset(NetworkWriter writer, global::MessageHandler_ItemUpdate.Message_ClientToServer_SharedAsset value)
        {
            _Write_VNetAssetShareResult(writer, value.SharedAsset);
        }

        /// <summary>
        /// Writes the flag and fourteen fields in the order _Read_VNetAssetShareResult reads them,
        /// with Files and DownloadState last.
        /// </summary>
        public static void _Write_VNetAssetShareResult(NetworkWriter writer, global::VNetAssetShareResult value)
        {
            if (value == null) { writer.WriteBool(false); return; }
            writer.WriteBool(true);
            {
                _Write_VNetAssetType(writer, value.AssetType);
            }
            {
                writer.WriteString(value.AssetName);
            }
            {
                writer.WriteInt(value.FileCount);
            }
            {
                writer.WriteInt(value.SizeBytes);
            }
            {
                writer.WriteFloat(value.SizeMegaBytes);
            }
            {
                writer.WriteBool(value.Success);
            }
            {
                writer.WriteULong(value.Owner);
            }
            {
                writer.WriteULong(value.FileOwner);
            }
            {
                writer.WriteBytesAndSize(value.SessionID);
            }
            {
                writer.WriteString(value.AssetID);
            }
            {
                writer.WriteString(value.AssetLoadID);
            }
            {
                writer.WriteInt(value.AssetRegion);
            }
            {
                WriteList_VNetAssetFile(writer, value.Files);
            }
            {
                _Write_VNetAssetDownloadState(writer, value.DownloadState);
            }
        }

        /// <summary>
        /// Writes the file list through the registered _Write_VNetAssetFile.
        /// </summary>
        public static void WriteList_VNetAssetFile(NetworkWriter writer, System.Collections.Generic.List<global::VNetAssetFile> value) => writer.WriteList<global::VNetAssetFile>(value);

        /// <summary>
        /// Mirrors _Read_VNetAssetFile: the path first, then the five byte arrays in the same
        /// order.
        /// </summary>
        public static void _Write_VNetAssetFile(NetworkWriter writer, global::VNetAssetFile value)
        {
            if (value == null) { writer.WriteBool(false); return; }
            writer.WriteBool(true);
            {
                writer.WriteString(value.RelativeFilePath);
            }
            {
                writer.WriteBytesAndSize(value.FileID);
            }
            {
                writer.WriteBytesAndSize(value.SoundID);
            }
            {
                writer.WriteBytesAndSize(value.AESEncryptionKey);
            }
            {
                writer.WriteBytesAndSize(value.AESEncryptionIV);
            }
            {
                writer.WriteBytesAndSize(value.AESEncryptionSessionIV);
            }
        }

        /// <summary>
        /// Widens the enum to an int.
        /// </summary>
        public static void _Write_VNetAssetDownloadState(NetworkWriter writer, global::VNetAssetDownloadState value)
        {
            writer.WriteInt((int)value);
        }

        /// <summary>
        /// Reads the SharedAssetID string, then the SessionID byte array.
        /// </summary>
        public static global::MessageHandler_ItemUpdate.Message_ServerToClient_ReceivedSharedAsset ReadMessage_ServerToClient_ReceivedSharedAsset(NetworkReader reader)
        {
            return new global::MessageHandler_ItemUpdate.Message_ServerToClient_ReceivedSharedAsset
            {
                SharedAssetID = reader.ReadString(),
                SessionID = reader.ReadBytesAndSize()
            };
        }

        /// <summary>
        /// Writes the string first, then the byte array.
        /// </summary>
        public static void WriteMessage_ServerToClient_ReceivedSharedAsset(NetworkWriter writer, global::MessageHandler_ItemUpdate.Message_ServerToClient_ReceivedSharedAsset value)
        {
            writer.WriteString(value.SharedAssetID);
            writer.WriteBytesAndSize(value.SessionID);
        }

        /// <summary>
        /// A single list of share results.
        /// </summary>
        public static global::MessageHandler_ItemUpdate.Message_ServerToClient_NewAssetInfoForClient ReadMessage_ServerToClient_NewAssetInfoForClient(NetworkReader reader)
        {
            return new global::MessageHandler_ItemUpdate.Message_ServerToClient_NewAssetInfoForClient
            {
                SharedAssets = ReadList_VNetAssetShareResult(reader)
            };
        }

        /// <summary>
        /// Entries are read through _Read_VNetAssetShareResult, each with its own presence flag.
        /// </summary>
        public static System.Collections.Generic.List<global::VNetAssetShareResult> ReadList_VNetAssetShareResult(NetworkReader reader) => reader.ReadList<global::VNetAssetShareResult>();

        /// <summary>
        /// Writes the SharedAssets list.
        /// </summary>
        public static void WriteMessage_ServerToClient_NewAssetInfoForClient(NetworkWriter writer, global::MessageHandler_ItemUpdate.Message_ServerToClient_NewAssetInfoForClient value)
        {
            WriteList_VNetAssetShareResult(writer, value.SharedAssets);
        }

        /// <summary>
        /// List writer that uses _Write_VNetAssetShareResult for each element.
        /// </summary>
        public static void WriteList_VNetAssetShareResult(NetworkWriter writer, System.Collections.Generic.List<global::VNetAssetShareResult> value) => writer.WriteList<global::VNetAssetShareResult>(value);

        /// <summary>
        /// Loaded comes before the nullable Model, so Loaded is always present even when Model is
        /// null.
        /// </summary>
        public static global::MessageHandler_ModelChanged.Message_ClientToServer_ModelChanged ReadMessage_ClientToServer_ModelChanged(NetworkReader reader)
        {
            return new global::MessageHandler_ModelChanged.Message_ClientToServer_ModelChanged
            {
                Loaded = reader.ReadBool(),
                Model = _Read_VNetAssetShareResult(reader)
            };
        }

        /// <summary>
        /// Writes Loaded first, then the model with its flag.
        /// </summary>
        public static void WriteMessage_ClientToServer_ModelChanged(NetworkWriter writer, global::MessageHandler_ModelChanged.Message_ClientToServer_ModelChanged value)
        {
            writer.WriteBool(value.Loaded);
            _Write_VNetAssetShareResult(writer, value.Model);
        }

        /// <summary>
        /// Three fields, with SteamID between Loaded and Model. The layout differs from the
        /// client-to-server model message, so the two readers cannot be swapped.
        /// </summary>
        public static global::MessageHandler_ModelChanged.Message_ServerToClient_ModelChanged ReadMessage_ServerToClient_ModelChanged(NetworkReader reader)
        {
            return new global::MessageHandler_ModelChanged.Message_ServerToClient_ModelChanged
            {
                Loaded = reader.ReadBool(),
                SteamID = reader.ReadULong(),
                Model = _Read_VNetAssetShareResult(reader)
            };
        }

        /// <summary>
        /// Writes Loaded, SteamID, then Model.
        /// </summary>
        public static void WriteMessage_ServerToClient_ModelChanged(NetworkWriter writer, global::MessageHandler_ModelChanged.Message_ServerToClient_ModelChanged value)
        {
            writer.WriteBool(value.Loaded);
            writer.WriteULong(value.SteamID);
            _Write_VNetAssetShareResult(writer, value.Model);
        }

        /// <summary>
        /// The body is a single model state, which may be null.
        /// </summary>
        public static global::MessageHandler_ModelData.Message_ClientToServer_ModelStateData ReadMessage_ClientToServer_ModelStateData(NetworkReader reader)
        {
            return new global::MessageHandler_ModelData.Message_ClientToServer_ModelStateData
            {
                ModelData = _Read_VNetModelStateData(reader)
            };
        }

        /// <summary>
        /// Eleven fields follow the presence flag. ParamData and OpacityData are byte arrays while
        /// Parameters and Opacities are float arrays, and all four are independent values on the
        /// wire. Live2DItems is a list whose entries are nullable objects, each carrying a nested
        /// OtherState.
        /// </summary>
        public static global::MessageHandler_ModelData.VNetModelStateData _Read_VNetModelStateData(NetworkReader reader)
        {
            if (!reader.ReadBool()) return null;
            global::MessageHandler_ModelData.VNetModelStateData obj = new global::MessageHandler_ModelData.VNetModelStateData();
            {
                obj.ModelID = reader.ReadString();
            }
            {
                obj.ParamData = reader.ReadBytesAndSize();
            }
            {
                obj.OpacityData = reader.ReadBytesAndSize();
            }
            {
                // Float arrays go through ReadArray<float>, so their length comes from the stream
                // rather than from any field here.
                obj.Parameters = ReadArray_float(reader);
            }
            {
                obj.Opacities = ReadArray_float(reader);
            }
            {
                obj.Live2DItems = ReadList_VNetModelStateData_Live2DItem(reader);
            }
            {
                obj.Position = reader.ReadVector3();
            }
            {
                obj.Rotation = reader.ReadFloat();
            }
            {
                obj.SteamID = reader.ReadULong();
            }
            {
                obj.Counter = reader.ReadInt();
            }
            {
                obj.Timestamp = reader.ReadFloat();
            }
            return obj;
        }

        /// <summary>
        /// Array reader shared by the Parameters and Opacities of both the model state and its
        /// items.
        /// </summary>
        public static float[] ReadArray_float(NetworkReader reader) => reader.ReadArray<float>();

        /// <summary>
        /// Entries are read through _Read_VNetModelStateData_Live2DItem.
        /// </summary>
        public static System.Collections.Generic.List<global::MessageHandler_ModelData.VNetModelStateData_Live2DItem> ReadList_VNetModelStateData_Live2DItem(NetworkReader reader) => reader.ReadList<global::MessageHandler_ModelData.VNetModelStateData_Live2DItem>();

        /// <summary>
        /// Six fields follow the flag, ending with OtherState, which is read by a nested reader
        /// with its own flag. A null OtherState leaves one false as the item's last field.
        /// </summary>
        public static global::MessageHandler_ModelData.VNetModelStateData_Live2DItem _Read_VNetModelStateData_Live2DItem(NetworkReader reader)
        {
            if (!reader.ReadBool()) return null;
            global::MessageHandler_ModelData.VNetModelStateData_Live2DItem obj = new global::MessageHandler_ModelData.VNetModelStateData_Live2DItem();
            {
                obj.ItemID = reader.ReadInt();
            }
            {
                obj.ParamData = reader.ReadBytesAndSize();
            }
            {
                obj.OpacityData = reader.ReadBytesAndSize();
            }
            {
                obj.Parameters = ReadArray_float(reader);
            }
            {
                obj.Opacities = ReadArray_float(reader);
            }
            {
                obj.OtherState = _Read_VNetModelStateData_Live2DOtherModelState(reader);
            }
            return obj;
        }

        /// <summary>
        /// Two fields follow the flag: the ActiveExpressions string array and the DraggingPhysics
        /// int.
        /// </summary>
        public static global::MessageHandler_ModelData.VNetModelStateData_Live2DOtherModelState _Read_VNetModelStateData_Live2DOtherModelState(NetworkReader reader)
        {
            if (!reader.ReadBool()) return null;
            global::MessageHandler_ModelData.VNetModelStateData_Live2DOtherModelState obj = new global::MessageHandler_ModelData.VNetModelStateData_Live2DOtherModelState();
            {
                obj.ActiveExpressions = ReadArray_string(reader);
            }
            {
                obj.DraggingPhysics = reader.ReadInt();
            }
            return obj;
        }

        /// <summary>
        /// String array reader; each element goes through the registered string reader.
        /// </summary>
        public static string[] ReadArray_string(NetworkReader reader) => reader.ReadArray<string>();

        /// <summary>
        /// Writes the model-state body through _Write_VNetModelStateData.
        /// </summary>
        public static void WriteMessage_ClientToServer_ModelStateData(NetworkWriter writer, global::MessageHandler_ModelData.Message_ClientToServer_ModelStateData value)
        {
            _Write_VNetModelStateData(writer, value.ModelData);
        }

        /// <summary>
        /// Writes the flag and eleven fields in reader order. For example, a state with two items
        /// writes ModelID and its four arrays, then a count of two and two item bodies, then
        /// Position, Rotation, SteamID, Counter and Timestamp.
        /// </summary>
        public static void _Write_VNetModelStateData(NetworkWriter writer, global::MessageHandler_ModelData.VNetModelStateData value)
        {
            if (value == null) { writer.WriteBool(false); return; }
            writer.WriteBool(true);
            {
                writer.WriteString(value.ModelID);
            }
            {
                writer.WriteBytesAndSize(value.ParamData);
            }
            {
                writer.WriteBytesAndSize(value.OpacityData);
            }
            {
                WriteArray_float(writer, value.Parameters);
            }
            {
                WriteArray_float(writer, value.Opacities);
            }
            {
                WriteList_VNetModelStateData_Live2DItem(writer, value.Live2DItems);
            }
            {
                writer.WriteVector3(value.Position);
            }
            {
                writer.WriteFloat(value.Rotation);
            }
            {
                writer.WriteULong(value.SteamID);
            }
            {
                writer.WriteInt(value.Counter);
            }
            {
                writer.WriteFloat(value.Timestamp);
            }
        }

        /// <summary>
        /// Float array writer used for Parameters and Opacities.
        /// </summary>
        public static void WriteArray_float(NetworkWriter writer, float[] value) => writer.WriteArray<float>(value);

        /// <summary>
        /// List writer that hands each item to _Write_VNetModelStateData_Live2DItem.
        /// </summary>
        public static void WriteList_VNetModelStateData_Live2DItem(NetworkWriter writer, System.Collections.Generic.List<global::MessageHandler_ModelData.VNetModelStateData_Live2DItem> value) => writer.WriteList<global::MessageHandler_ModelData.VNetModelStateData_Live2DItem>(value);

        /// <summary>
        /// Mirrors _Read_VNetModelStateData_Live2DItem, with OtherState written last.
        /// </summary>
        public static void _Write_VNetModelStateData_Live2DItem(NetworkWriter writer, global::MessageHandler_ModelData.VNetModelStateData_Live2DItem value)
        {
            if (value == null) { writer.WriteBool(false); return; }
            writer.WriteBool(true);
            {
                writer.WriteInt(value.ItemID);
            }
            {
                writer.WriteBytesAndSize(value.ParamData);
            }
            {
                writer.WriteBytesAndSize(value.OpacityData);
            }
            {
                WriteArray_float(writer, value.Parameters);
            }
            {
                WriteArray_float(writer, value.Opacities);
            }
            {
                _Write_VNetModelStateData_Live2DOtherModelState(writer, value.OtherState);
            }
        }

        /// <summary>
        /// Writes the flag, the expression array, then DraggingPhysics.
        /// </summary>
        public static void _Write_VNetModelStateData_Live2DOtherModelState(NetworkWriter writer, global::MessageHandler_ModelData.VNetModelStateData_Live2DOtherModelState value)
        {
            if (value == null) { writer.WriteBool(false); return; }
            writer.WriteBool(true);
            {
                WriteArray_string(writer, value.ActiveExpressions);
            }
            {
                writer.WriteInt(value.DraggingPhysics);
            }
        }

        /// <summary>
        /// String array writer; each element goes through the registered string writer.
        /// </summary>
        public static void WriteArray_string(NetworkWriter writer, string[] value) => writer.WriteArray<string>(value);

        /// <summary>
        /// A single list of model states.
        /// </summary>
        public static global::MessageHandler_ModelData.Message_ServerToClient_ModelStateData ReadMessage_ServerToClient_ModelStateData(NetworkReader reader)
        {
            return new global::MessageHandler_ModelData.Message_ServerToClient_ModelStateData
            {
                ModelData = ReadList_VNetModelStateData(reader)
            };
        }

        /// <summary>
        /// Elements are read through _Read_VNetModelStateData.
        /// </summary>
        public static System.Collections.Generic.List<global::MessageHandler_ModelData.VNetModelStateData> ReadList_VNetModelStateData(NetworkReader reader) => reader.ReadList<global::MessageHandler_ModelData.VNetModelStateData>();

        /// <summary>
        /// Writes the ModelData list.
        /// </summary>
        public static void WriteMessage_ServerToClient_ModelStateData(NetworkWriter writer, global::MessageHandler_ModelData.Message_ServerToClient_ModelStateData value)
        {
            WriteList_VNetModelStateData(writer, value.ModelData);
        }

        /// <summary>
        /// The per-element writer is _Write_VNetModelStateData.
        /// </summary>
        public static void WriteList_VNetModelStateData(NetworkWriter writer, System.Collections.Generic.List<global::MessageHandler_ModelData.VNetModelStateData> value) => writer.WriteList<global::MessageHandler_ModelData.VNetModelStateData>(value);

        /// <summary>
        /// A single bool.
        /// </summary>
        public static global::MessageHandler_ModelSharing.Message_ClientToServer_ModelSharing ReadMessage_ClientToServer_ModelSharing(NetworkReader reader)
        {
            return new global::MessageHandler_ModelSharing.Message_ClientToServer_ModelSharing
            {
                AllowSharing = reader.ReadBool()
            };
        }

        /// <summary>
        /// Writes AllowSharing.
        /// </summary>
        public static void WriteMessage_ClientToServer_ModelSharing(NetworkWriter writer, global::MessageHandler_ModelSharing.Message_ClientToServer_ModelSharing value)
        {
            writer.WriteBool(value.AllowSharing);
        }

        /// <summary>
        /// A single ulong PlayerID.
        /// </summary>
        public static global::MessageHandler_Order.Message_ClientToServer_Order ReadMessage_ClientToServer_Order(NetworkReader reader)
        {
            return new global::MessageHandler_Order.Message_ClientToServer_Order
            {
                PlayerID = reader.ReadULong()
            };
        }

        /// <summary>
        /// Writes PlayerID.
        /// </summary>
        public static void WriteMessage_ClientToServer_Order(NetworkWriter writer, global::MessageHandler_Order.Message_ClientToServer_Order value)
        {
            writer.WriteULong(value.PlayerID);
        }

        /// <summary>
        /// A single ulong list.
        /// </summary>
        public static global::MessageHandler_Order.Message_ServerToClient_Order ReadMessage_ServerToClient_Order(NetworkReader reader)
        {
            return new global::MessageHandler_Order.Message_ServerToClient_Order
            {
                PlayerIDs = ReadList_ulong(reader)
            };
        }

        /// <summary>
        /// Writes through the shared ulong list writer.
        /// </summary>
        public static void WriteMessage_ServerToClient_Order(NetworkWriter writer, global::MessageHandler_Order.Message_ServerToClient_Order value)
        {
            WriteList_ulong(writer, value.PlayerIDs);
        }

        /// <summary>
        /// Four fields: the Ping int, UploadDownloadState as a raw byte with no enum cast, then two
        /// nullable progress objects read by the same helper. Upload details always precede
        /// download details.
        /// </summary>
        public static global::MessageHandler_Ping.Message_ClientToServer_Ping ReadMessage_ClientToServer_Ping(NetworkReader reader)
        {
            return new global::MessageHandler_Ping.Message_ClientToServer_Ping
            {
                Ping = reader.ReadInt(),
                UploadDownloadState = reader.ReadByte(),
                UploadStateDetails = _Read_VNetAssetUploadDownloadProgress(reader),
                DownloadStateDetails = _Read_VNetAssetUploadDownloadProgress(reader)
            };
        }

        /// <summary>
        /// Six fields follow the presence flag, in the order _Write_VNetAssetUploadDownloadProgress
        /// writes them.
        /// </summary>
        public static global::VNetAssetUploadDownloadProgress _Read_VNetAssetUploadDownloadProgress(NetworkReader reader)
        {
            if (!reader.ReadBool()) return null;
            global::VNetAssetUploadDownloadProgress obj = new global::VNetAssetUploadDownloadProgress();
            {
                obj.IsValid = reader.ReadBool();
            }
            {
                obj.IsUpload = reader.ReadBool();
            }
            {
                obj.TotalKilobytes = reader.ReadInt();
            }
            {
                obj.DoneKilobytes = reader.ReadInt();
            }
            {
                // ProgressPercent is sent as its own float and is not computed here from the two
                // kilobyte counts.
                obj.ProgressPercent = reader.ReadFloat();
            }
            {
                obj.TotalActive = reader.ReadInt();
            }
            return obj;
        }

        /// <summary>
        /// For example, when neither progress object is set, the message is the int, the byte, then
        /// two false flags.
        /// </summary>
        public static void WriteMessage_ClientToServer_Ping(NetworkWriter writer, global::MessageHandler_Ping.Message_ClientToServer_Ping value)
        {
            writer.WriteInt(value.Ping);
            writer.WriteByte(value.UploadDownloadState);
            _Write_VNetAssetUploadDownloadProgress(writer, value.UploadStateDetails);
            _Write_VNetAssetUploadDownloadProgress(writer, value.DownloadStateDetails);
        }

        /// <summary>
        /// Mirrors _Read_VNetAssetUploadDownloadProgress field for field.
        /// </summary>
        public static void _Write_VNetAssetUploadDownloadProgress(NetworkWriter writer, global::VNetAssetUploadDownloadProgress value)
        {
            if (value == null) { writer.WriteBool(false); return; }
            writer.WriteBool(true);
            {
                writer.WriteBool(value.IsValid);
            }
            {
                writer.WriteBool(value.IsUpload);
            }
            {
                writer.WriteInt(value.TotalKilobytes);
            }
            {
                writer.WriteInt(value.DoneKilobytes);
            }
            {
                writer.WriteFloat(value.ProgressPercent);
            }
            {
                writer.WriteInt(value.TotalActive);
            }
        }

        /// <summary>
        /// Six lists in a fixed order, each with its own count; nothing here requires them to line
        /// up by index. The two progress lists hold nullable objects, each entry with its own flag.
        /// </summary>
        public static global::MessageHandler_Ping.Message_ServerToClient_Ping ReadMessage_ServerToClient_Ping(NetworkReader reader)
        {
            return new global::MessageHandler_Ping.Message_ServerToClient_Ping
            {
                PlayerIDs = ReadList_ulong(reader),
                Nicknames = ReadList_string(reader),
                Ping = ReadList_int(reader),
                UploadDownloadState = ReadList_byte(reader),
                UploadStateDetails = ReadList_VNetAssetUploadDownloadProgress(reader),
                DownloadStateDetails = ReadList_VNetAssetUploadDownloadProgress(reader)
            };
        }

        /// <summary>
        /// String list reader; also used for YourSharedItems in the auth response.
        /// </summary>
        public static System.Collections.Generic.List<string> ReadList_string(NetworkReader reader) => reader.ReadList<string>();

        /// <summary>
        /// Int list reader; also used for ArtMeshIDs in the color state.
        /// </summary>
        public static System.Collections.Generic.List<int> ReadList_int(NetworkReader reader) => reader.ReadList<int>();

        /// <summary>
        /// Byte list reader, one element per byte value.
        /// </summary>
        public static System.Collections.Generic.List<byte> ReadList_byte(NetworkReader reader) => reader.ReadList<byte>();

        /// <summary>
        /// Elements are read through _Read_VNetAssetUploadDownloadProgress.
        /// </summary>
        public static System.Collections.Generic.List<global::VNetAssetUploadDownloadProgress> ReadList_VNetAssetUploadDownloadProgress(NetworkReader reader) => reader.ReadList<global::VNetAssetUploadDownloadProgress>();

        /// <summary>
        /// Writes the six lists in the same order the reader expects them.
        /// </summary>
        public static void WriteMessage_ServerToClient_Ping(NetworkWriter writer, global::MessageHandler_Ping.Message_ServerToClient_Ping value)
        {
            WriteList_ulong(writer, value.PlayerIDs);
            WriteList_string(writer, value.Nicknames);
            WriteList_int(writer, value.Ping);
            WriteList_byte(writer, value.UploadDownloadState);
            WriteList_VNetAssetUploadDownloadProgress(writer, value.UploadStateDetails);
            WriteList_VNetAssetUploadDownloadProgress(writer, value.DownloadStateDetails);
        }

        /// <summary>
        /// String list writer; also used by WriteAuthResponseMessage.
        /// </summary>
        public static void WriteList_string(NetworkWriter writer, System.Collections.Generic.List<string> value) => writer.WriteList<string>(value);

        /// <summary>
        /// Int list writer; also used for ArtMeshIDs.
        /// </summary>
        public static void WriteList_int(NetworkWriter writer, System.Collections.Generic.List<int> value) => writer.WriteList<int>(value);

        /// <summary>
        /// Byte list writer.
        /// </summary>
        public static void WriteList_byte(NetworkWriter writer, System.Collections.Generic.List<byte> value) => writer.WriteList<byte>(value);

        /// <summary>
        /// Elements are written through _Write_VNetAssetUploadDownloadProgress.
        /// </summary>
        public static void WriteList_VNetAssetUploadDownloadProgress(NetworkWriter writer, System.Collections.Generic.List<global::VNetAssetUploadDownloadProgress> value) => writer.WriteList<global::VNetAssetUploadDownloadProgress>(value);

        /// <summary>
        /// Reads PlayerID as a ulong, then a nullable color state that carries its own PlayerID, so
        /// the id appears twice on the wire whenever the state is present.
        /// </summary>
        public static global::MessageHandler_Recolor.Message_ClientToServer_ColorUpdate ReadMessage_ClientToServer_ColorUpdate(NetworkReader reader)
        {
            return new global::MessageHandler_Recolor.Message_ClientToServer_ColorUpdate
            {
                PlayerID = reader.ReadULong(),
                ColorStateUpdate = _Read_ModelArtMeshColorState(reader)
            };
        }

        /// <summary>
        /// Seven fields follow the flag. ModelType is an int-backed enum, ArtMeshIDs is an int
        /// list, and ScreenColors and MultiplyColors are Color lists, each with its own count.
        /// </summary>
        public static global::MessageHandler_Recolor.ModelArtMeshColorState _Read_ModelArtMeshColorState(NetworkReader reader)
        {
            if (!reader.ReadBool()) return null;
            global::MessageHandler_Recolor.ModelArtMeshColorState obj = new global::MessageHandler_Recolor.ModelArtMeshColorState();
            {
                obj.PlayerID = reader.ReadULong();
            }
            {
                obj.FadeTime = reader.ReadFloat();
            }
            {
                obj.ModelType = _Read_RecolorType(reader);
            }
            {
                obj.ModelID = reader.ReadString();
            }
            {
                obj.ArtMeshIDs = ReadList_int(reader);
            }
            {
                obj.ScreenColors = ReadList_Color(reader);
            }
            {
                obj.MultiplyColors = ReadList_Color(reader);
            }
            return obj;
        }

        /// <summary>
        /// The enum is read from a full int.
        /// </summary>
        public static global::MessageHandler_Recolor.RecolorType _Read_RecolorType(NetworkReader reader)
        {
            return (global::MessageHandler_Recolor.RecolorType)reader.ReadInt();
        }

        /// <summary>
        /// Color list reader; elements go through NetworkReaderExtensions.ReadColor, as registered.
        /// </summary>
        public static System.Collections.Generic.List<UnityEngine.Color> ReadList_Color(NetworkReader reader) => reader.ReadList<UnityEngine.Color>();

        /// <summary>
        /// Writes the outer PlayerID, then the color state.
        /// </summary>
        public static void WriteMessage_ClientToServer_ColorUpdate(NetworkWriter writer, global::MessageHandler_Recolor.Message_ClientToServer_ColorUpdate value)
        {
            writer.WriteULong(value.PlayerID);
            _Write_ModelArtMeshColorState(writer, value.ColorStateUpdate);
        }

        /// <summary>
        /// Mirrors _Read_ModelArtMeshColorState, with the two Color lists last.
        /// </summary>
        public static void _Write_ModelArtMeshColorState(NetworkWriter writer, global::MessageHandler_Recolor.ModelArtMeshColorState value)
        {
            if (value == null) { writer.WriteBool(false); return; }
            writer.WriteBool(true);
            {
                writer.WriteULong(value.PlayerID);
            }
            {
                writer.WriteFloat(value.FadeTime);
            }
            {
                _Write_RecolorType(writer, value.ModelType);
            }
            {
                writer.WriteString(value.ModelID);
            }
            {
                WriteList_int(writer, value.ArtMeshIDs);
            }
            {
                WriteList_Color(writer, value.ScreenColors);
            }
            {
                WriteList_Color(writer, value.MultiplyColors);
            }
        }

        /// <summary>
        /// Widens the enum to an int.
        /// </summary>
        public static void _Write_RecolorType(NetworkWriter writer, global::MessageHandler_Recolor.RecolorType value)
        {
            writer.WriteInt((int)value);
        }

        /// <summary>
        /// Color list writer.
        /// </summary>
        public static void WriteList_Color(NetworkWriter writer, System.Collections.Generic.List<UnityEngine.Color> value) => writer.WriteList<UnityEngine.Color>(value);

        /// <summary>
        /// Same layout as the client-to-server color update.
        /// </summary>
        public static global::MessageHandler_Recolor.Message_ServerToClient_ColorUpdate ReadMessage_ServerToClient_ColorUpdate(NetworkReader reader)
        {
            return new global::MessageHandler_Recolor.Message_ServerToClient_ColorUpdate
            {
                PlayerID = reader.ReadULong(),
                ColorStateUpdate = _Read_ModelArtMeshColorState(reader)
            };
        }

        /// <summary>
        /// Writes PlayerID, then the shared color-state body.
        /// </summary>
        public static void WriteMessage_ServerToClient_ColorUpdate(NetworkWriter writer, global::MessageHandler_Recolor.Message_ServerToClient_ColorUpdate value)
        {
            writer.WriteULong(value.PlayerID);
            _Write_ModelArtMeshColorState(writer, value.ColorStateUpdate);
        }

        /// <summary>
        /// Nine fields: MessageType as one byte, the PlaybackID int, SoundID as a byte array,
        /// StartedBy as an int, VNetItemID, then four floats (Volume, Pitch, Pan, FadeOutSeconds).
        /// </summary>
        public static global::MessageHandler_SoundEffects.Message_ClientToServer_Sound ReadMessage_ClientToServer_Sound(NetworkReader reader)
        {
            return new global::MessageHandler_SoundEffects.Message_ClientToServer_Sound
            {
                MessageType = _Read_SoundMessageType(reader),
                PlaybackID = reader.ReadInt(),
                SoundID = reader.ReadBytesAndSize(),
                StartedBy = _Read_SoundPlaybackStarter(reader),
                VNetItemID = reader.ReadInt(),
                Volume = reader.ReadFloat(),
                Pitch = reader.ReadFloat(),
                Pan = reader.ReadFloat(),
                FadeOutSeconds = reader.ReadFloat()
            };
        }

        /// <summary>
        /// Byte-sized enum; any byte value maps to some enum value.
        /// </summary>
        public static global::MessageHandler_SoundEffects.SoundMessageType _Read_SoundMessageType(NetworkReader reader)
        {
            return (global::MessageHandler_SoundEffects.SoundMessageType)reader.ReadByte();
        }

        /// <summary>
        /// The enum is read from a full int.
        /// </summary>
        public static global::SoundPlaybackStarter _Read_SoundPlaybackStarter(NetworkReader reader)
        {
            return (global::SoundPlaybackStarter)reader.ReadInt();
        }

        /// <summary>
        /// The four trailing floats must keep the reader's order; a swap would decode cleanly but
        /// mix up volume, pitch, pan and fade.
        /// </summary>
        public static void WriteMessage_ClientToServer_Sound(NetworkWriter writer, global::MessageHandler_SoundEffects.Message_ClientToServer_Sound value)
        {
            _Write_SoundMessageType(writer, value.MessageType);
            writer.WriteInt(value.PlaybackID);
            writer.WriteBytesAndSize(value.SoundID);
            _Write_SoundPlaybackStarter(writer, value.StartedBy);
            writer.WriteInt(value.VNetItemID);
            writer.WriteFloat(value.Volume);
            writer.WriteFloat(value.Pitch);
            writer.WriteFloat(value.Pan);
            writer.WriteFloat(value.FadeOutSeconds);
        }

        /// <summary>
        /// Narrows to a byte, so only values that fit in a byte round-trip unchanged.
        /// </summary>
        public static void _Write_SoundMessageType(NetworkWriter writer, global::MessageHandler_SoundEffects.SoundMessageType value)
        {
            writer.WriteByte((byte)value);
        }

        /// <summary>
        /// Widens the enum to an int.
        /// </summary>
        public static void _Write_SoundPlaybackStarter(NetworkWriter writer, global::SoundPlaybackStarter value)
        {
            writer.WriteInt((int)value);
        }

        /// <summary>
        /// The same nine fields as the client-to-server sound message with SteamID appended last,
        /// so the first nine fields line up byte for byte.
        /// </summary>
        public static global::MessageHandler_SoundEffects.Message_ServerToClient_Sound ReadMessage_ServerToClient_Sound(NetworkReader reader)
        {
            return new global::MessageHandler_SoundEffects.Message_ServerToClient_Sound
            {
                MessageType = _Read_SoundMessageType(reader),
                PlaybackID = reader.ReadInt(),
                SoundID = reader.ReadBytesAndSize(),
                StartedBy = _Read_SoundPlaybackStarter(reader),
                VNetItemID = reader.ReadInt(),
                Volume = reader.ReadFloat(),
                Pitch = reader.ReadFloat(),
                Pan = reader.ReadFloat(),
                FadeOutSeconds = reader.ReadFloat(),
                SteamID = reader.ReadULong()
            };
        }

        /// <summary>
        /// Writes the nine shared fields, then SteamID.
        /// </summary>
        public static void WriteMessage_ServerToClient_Sound(NetworkWriter writer, global::MessageHandler_SoundEffects.Message_ServerToClient_Sound value)
        {
            _Write_SoundMessageType(writer, value.MessageType);
            writer.WriteInt(value.PlaybackID);
            writer.WriteBytesAndSize(value.SoundID);
            _Write_SoundPlaybackStarter(writer, value.StartedBy);
            writer.WriteInt(value.VNetItemID);
            writer.WriteFloat(value.Volume);
            writer.WriteFloat(value.Pitch);
            writer.WriteFloat(value.Pan);
            writer.WriteFloat(value.FadeOutSeconds);
            writer.WriteULong(value.SteamID);
        }

        /// <summary>
        /// A single ulong KickedUser.
        /// </summary>
        public static global::MessageHandler_UserKicked.Message_ServerToClient_UserKicked ReadMessage_ServerToClient_UserKicked(NetworkReader reader)
        {
            return new global::MessageHandler_UserKicked.Message_ServerToClient_UserKicked
            {
                KickedUser = reader.ReadULong()
            };
        }

        /// <summary>
        /// Writes KickedUser.
        /// </summary>
        public static void WriteMessage_ServerToClient_UserKicked(NetworkWriter writer, global::MessageHandler_UserKicked.Message_ServerToClient_UserKicked value)
        {
            writer.WriteULong(value.KickedUser);
        }

        /// <summary>
        /// AuthKey and Version are both length-prefixed byte arrays, read before the Nickname
        /// string.
        /// </summary>
        public static Mirror.Authenticators.VTSNetAuthenticator.AuthRequestMessage ReadAuthRequestMessage(NetworkReader reader)
        {
            return new Mirror.Authenticators.VTSNetAuthenticator.AuthRequestMessage
            {
                AuthKey = reader.ReadBytesAndSize(),
                Version = reader.ReadBytesAndSize(),
                Nickname = reader.ReadString()
            };
        }

        /// <summary>
        /// AuthKey and Version have the same type, so only their order tells them apart.
        /// </summary>
        public static void WriteAuthRequestMessage(NetworkWriter writer, Mirror.Authenticators.VTSNetAuthenticator.AuthRequestMessage value)
        {
            writer.WriteBytesAndSize(value.AuthKey);
            writer.WriteBytesAndSize(value.Version);
            writer.WriteString(value.Nickname);
        }

        /// <summary>
        /// Seven fields: Code as a byte, two byte arrays, DataFPS as an int, SessionUptime as a
        /// uint, the InvitedUsers list and the YourSharedItems string list.
        /// </summary>
        public static Mirror.Authenticators.VTSNetAuthenticator.AuthResponseMessage ReadAuthResponseMessage(NetworkReader reader)
        {
            return new Mirror.Authenticators.VTSNetAuthenticator.AuthResponseMessage
            {
                Code = reader.ReadByte(),
                SessionKey = reader.ReadBytesAndSize(),
                FolderKey = reader.ReadBytesAndSize(),
                DataFPS = reader.ReadInt(),
                SessionUptime = reader.ReadUInt(),
                InvitedUsers = ReadList_SteamIDUserName(reader),
                YourSharedItems = ReadList_string(reader)
            };
        }

        /// <summary>
        /// Entries are read through ReadSteamIDUserName.
        /// </summary>
        public static System.Collections.Generic.List<Mirror.Authenticators.VTSNetAuthenticator.SteamIDUserName> ReadList_SteamIDUserName(NetworkReader reader) => reader.ReadList<Mirror.Authenticators.VTSNetAuthenticator.SteamIDUserName>();

        /// <summary>
        /// No presence flag, so each entry always carries all three fields: SteamID, UserName and
        /// Order.
        /// </summary>
        public static Mirror.Authenticators.VTSNetAuthenticator.SteamIDUserName ReadSteamIDUserName(NetworkReader reader)
        {
            return new Mirror.Authenticators.VTSNetAuthenticator.SteamIDUserName
            {
                SteamID = reader.ReadULong(),
                UserName = reader.ReadString(),
                Order = reader.ReadInt()
            };
        }

        /// <summary>
        /// Writes the seven fields in the order ReadAuthResponseMessage reads them.
        /// </summary>
        public static void WriteAuthResponseMessage(NetworkWriter writer, Mirror.Authenticators.VTSNetAuthenticator.AuthResponseMessage value)
        {
            writer.WriteByte(value.Code);
            writer.WriteBytesAndSize(value.SessionKey);
            writer.WriteBytesAndSize(value.FolderKey);
            writer.WriteInt(value.DataFPS);
            writer.WriteUInt(value.SessionUptime);
            WriteList_SteamIDUserName(writer, value.InvitedUsers);
            WriteList_string(writer, value.YourSharedItems);
        }

        /// <summary>
        /// Elements are written through WriteSteamIDUserName.
        /// </summary>
        public static void WriteList_SteamIDUserName(NetworkWriter writer, System.Collections.Generic.List<Mirror.Authenticators.VTSNetAuthenticator.SteamIDUserName> value) => writer.WriteList<Mirror.Authenticators.VTSNetAuthenticator.SteamIDUserName>(value);

        /// <summary>
        /// Writes three fields with no flag, matching ReadSteamIDUserName.
        /// </summary>
        public static void WriteSteamIDUserName(NetworkWriter writer, Mirror.Authenticators.VTSNetAuthenticator.SteamIDUserName value)
        {
            writer.WriteULong(value.SteamID);
            writer.WriteString(value.UserName);
            writer.WriteInt(value.Order);
        }

        /// <summary>
        /// Unity calls this at startup before the first scene loads, so every slot is filled before
        /// scene objects begin sending or receiving. Each assignment sets the static delegate of
        /// one generic type, so each T has exactly one slot, and assigning the same T again
        /// replaces the earlier method. The order of assignments does not matter, because
        /// collection helpers look up element slots only when they run.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void InitReadWriters()
        {
            // Primitive, Unity and Mirror types point at Mirror's own extension methods;
            // program-specific types further down point at methods of this class.
            Writer<byte>.write = NetworkWriterExtensions.WriteByte;
            Writer<sbyte>.write = NetworkWriterExtensions.WriteSByte;
            Writer<char>.write = NetworkWriterExtensions.WriteChar;
            Writer<bool>.write = NetworkWriterExtensions.WriteBool;
            Writer<ushort>.write = NetworkWriterExtensions.WriteUShort;
            Writer<short>.write = NetworkWriterExtensions.WriteShort;
            Writer<uint>.write = NetworkWriterExtensions.WriteUInt;
            Writer<int>.write = NetworkWriterExtensions.WriteInt;
            Writer<ulong>.write = NetworkWriterExtensions.WriteULong;
            Writer<long>.write = NetworkWriterExtensions.WriteLong;
            Writer<float>.write = NetworkWriterExtensions.WriteFloat;
            Writer<double>.write = NetworkWriterExtensions.WriteDouble;
            Writer<decimal>.write = NetworkWriterExtensions.WriteDecimal;
            Writer<string>.write = NetworkWriterExtensions.WriteString;
            Writer<byte[]>.write = NetworkWriterExtensions.WriteBytesAndSize;
            Writer<ArraySegment<byte>>.write = NetworkWriterExtensions.WriteBytesAndSizeSegment;
            Writer<Vector2>.write = NetworkWriterExtensions.WriteVector2;
            Writer<Vector3>.write = NetworkWriterExtensions.WriteVector3;
            Writer<Vector3?>.write = NetworkWriterExtensions.WriteVector3Nullable;
            Writer<Vector4>.write = NetworkWriterExtensions.WriteVector4;
            Writer<Vector2Int>.write = NetworkWriterExtensions.WriteVector2Int;
            Writer<Vector3Int>.write = NetworkWriterExtensions.WriteVector3Int;
            Writer<Color>.write = NetworkWriterExtensions.WriteColor;
            Writer<Color32>.write = NetworkWriterExtensions.WriteColor32;
            Writer<Quaternion>.write = NetworkWriterExtensions.WriteQuaternion;
            Writer<Quaternion?>.write = NetworkWriterExtensions.WriteQuaternionNullable;
            Writer<Rect>.write = NetworkWriterExtensions.WriteRect;
            Writer<Plane>.write = NetworkWriterExtensions.WritePlane;
            Writer<Ray>.write = NetworkWriterExtensions.WriteRay;
            Writer<Matrix4x4>.write = NetworkWriterExtensions.WriteMatrix4x4;
            Writer<Guid>.write = NetworkWriterExtensions.WriteGuid;
            Writer<NetworkIdentity>.write = NetworkWriterExtensions.WriteNetworkIdentity;
            Writer<NetworkBehaviour>.write = NetworkWriterExtensions.WriteNetworkBehaviour;
            Writer<Transform>.write = NetworkWriterExtensions.WriteTransform;
            Writer<GameObject>.write = NetworkWriterExtensions.WriteGameObject;
            Writer<Uri>.write = NetworkWriterExtensions.WriteUri;
            // From here on, writers point at this class's methods, beginning with Mirror's own
            // message types.
            Writer<ReadyMessage>.write = WriteReadyMessage;
            Writer<NotReadyMessage>.write = WriteNotReadyMessage;
            Writer<AddPlayerMessage>.write = WriteAddPlayerMessage;
            Writer<SceneMessage>.write = WriteSceneMessage;
            Writer<SceneOperation>.write = WriteSceneOperation;
            Writer<CommandMessage>.write = WriteCommandMessage;
            Writer<RpcMessage>.write = WriteRpcMessage;
            Writer<SpawnMessage>.write = WriteSpawnMessage;
            Writer<ObjectSpawnStartedMessage>.write = WriteObjectSpawnStartedMessage;
            Writer<ObjectSpawnFinishedMessage>.write = WriteObjectSpawnFinishedMessage;
            Writer<ObjectDestroyMessage>.write = WriteObjectDestroyMessage;
            Writer<ObjectHideMessage>.write = WriteObjectHideMessage;
            Writer<EntityStateMessage>.write = WriteEntityStateMessage;
            Writer<NetworkPingMessage>.write = WriteNetworkPingMessage;
            Writer<NetworkPongMessage>.write = WriteNetworkPongMessage;
            Writer<global::MessageHandler_Chat.Message_ClientToServer_ChatMessage>.write = WriteMessage_ClientToServer_ChatMessage;
            Writer<global::VNetChatMessage>.write = _Write_VNetChatMessage;
            Writer<global::MessageHandler_Chat.Message_ServerToClient_ChatMessage>.write = WriteMessage_ServerToClient_ChatMessage;
            // This list writer needs Writer<VNetChatMessage>.write, set just above, when it is
            // called, not when it is registered.
            Writer<System.Collections.Generic.List<global::VNetChatMessage>>.write = WriteList_VNetChatMessage;
            Writer<global::MessageHandler_CollabParticipantUpdate.Message_ServerToClient_Participants>.write = WriteMessage_ServerToClient_Participants;
            Writer<System.Collections.Generic.List<ulong>>.write = WriteList_ulong;
            Writer<global::MessageHandler_CrossPin.Message_ClientToServer_CrossPin>.write = WriteMessage_ClientToServer_CrossPin;
            Writer<global::MessageHandler_CrossPin.VNetCrossPinData>.write = _Write_VNetCrossPinData;
            Writer<global::VNetItemPinData>.write = _Write_VNetItemPinData;
            Writer<System.Collections.Generic.List<UnityEngine.Vector3>>.write = WriteList_UnityEngine_Vector3;
            Writer<global::MessageHandler_CrossPin.Message_ServerToClient_CrossPin>.write = WriteMessage_ServerToClient_CrossPin;
            Writer<global::MessageHandler_FPS.Message_ServerToClient_FPS>.write = WriteMessage_ServerToClient_FPS;
            Writer<global::MessageHandler_ItemLoaded.Message_ClientToServer_ItemLoadUpdate>.write = WriteMessage_ClientToServer_ItemLoadUpdate;
            Writer<System.Collections.Generic.List<global::VNetItemMetadata>>.write = WriteList_VNetItemMetadata;
            Writer<global::VNetItemMetadata>.write = _Write_VNetItemMetadata;
            Writer<global::VNetAssetType>.write = _Write_VNetAssetType;
            Writer<global::VNetItemPositionState>.write = _Write_VNetItemPositionState;
            Writer<global::MessageHandler_ItemLoaded.Message_ServerToClient_FullParticipantItemStateUpdate>.write = WriteMessage_ServerToClient_FullParticipantItemStateUpdate;
            Writer<global::MessageHandler_ItemLoaded.Message_ServerToClient_SingleItemLoadUpdate>.write = WriteMessage_ServerToClient_SingleItemLoadUpdate;
            Writer<global::MessageHandler_ItemLoaded.Message_ClientToServer_RemoveItem>.write = WriteMessage_ClientToServer_RemoveItem;
            Writer<global::MessageHandler_ItemLoaded.Message_ServerToClient_RemoveItem>.write = WriteMessage_ServerToClient_RemoveItem;
            Writer<global::MessageHandler_ItemPosition.Message_ClientToServer_ItemPosition>.write = WriteMessage_ClientToServer_ItemPosition;
            Writer<System.Collections.Generic.List<global::VNetItemPositionState>>.write = WriteList_VNetItemPositionState;
            Writer<global::MessageHandler_ItemPosition.Message_ServerToClient_ItemPositionsUpdated>.write = WriteMessage_ServerToClient_ItemPositionsUpdated;
            // The outer writer calls the inner list slot set by WriteList_VNetItemPositionState's
            // registration.
            Writer<System.Collections.Generic.List<System.Collections.Generic.List<global::VNetItemPositionState>>>.write = WriteList_List_VNetItemPositionState;
            Writer<global::MessageHandler_ItemUpdate.Message_ClientToServer_SharedAsset>.write = WriteMessage_ClientToServer_SharedAsset;
            Writer<global::VNetAssetShareResult>.write = _Write_VNetAssetShareResult;
            Writer<System.Collections.Generic.List<global::VNetAssetFile>>.write = WriteList_VNetAssetFile;
            Writer<global::VNetAssetFile>.write = _Write_VNetAssetFile;
            Writer<global::VNetAssetDownloadState>.write = _Write_VNetAssetDownloadState;
            Writer<global::MessageHandler_ItemUpdate.Message_ServerToClient_ReceivedSharedAsset>.write = WriteMessage_ServerToClient_ReceivedSharedAsset;
            Writer<global::MessageHandler_ItemUpdate.Message_ServerToClient_NewAssetInfoForClient>.write = WriteMessage_ServerToClient_NewAssetInfoForClient;
            Writer<System.Collections.Generic.List<global::VNetAssetShareResult>>.write = WriteList_VNetAssetShareResult;
            Writer<global::MessageHandler_ModelChanged.Message_ClientToServer_ModelChanged>.write = WriteMessage_ClientToServer_ModelChanged;
            Writer<global::MessageHandler_ModelChanged.Message_ServerToClient_ModelChanged>.write = WriteMessage_ServerToClient_ModelChanged;
            Writer<global::MessageHandler_ModelData.Message_ClientToServer_ModelStateData>.write = WriteMessage_ClientToServer_ModelStateData;
            Writer<global::MessageHandler_ModelData.VNetModelStateData>.write = _Write_VNetModelStateData;
            // This slot lets a float[] itself be written as a generic value; WriteArray_float
            // writes each element through Writer<float>.write.
            Writer<float[]>.write = WriteArray_float;
            Writer<System.Collections.Generic.List<global::MessageHandler_ModelData.VNetModelStateData_Live2DItem>>.write = WriteList_VNetModelStateData_Live2DItem;
            Writer<global::MessageHandler_ModelData.VNetModelStateData_Live2DItem>.write = _Write_VNetModelStateData_Live2DItem;
            Writer<global::MessageHandler_ModelData.VNetModelStateData_Live2DOtherModelState>.write = _Write_VNetModelStateData_Live2DOtherModelState;
            Writer<string[]>.write = WriteArray_string;
            Writer<global::MessageHandler_ModelData.Message_ServerToClient_ModelStateData>.write = WriteMessage_ServerToClient_ModelStateData;
            Writer<System.Collections.Generic.List<global::MessageHandler_ModelData.VNetModelStateData>>.write = WriteList_VNetModelStateData;
            Writer<global::MessageHandler_ModelSharing.Message_ClientToServer_ModelSharing>.write = WriteMessage_ClientToServer_ModelSharing;
            Writer<global::MessageHandler_Order.Message_ClientToServer_Order>.write = WriteMessage_ClientToServer_Order;
            Writer<global::MessageHandler_Order.Message_ServerToClient_Order>.write = WriteMessage_ServerToClient_Order;
            Writer<global::MessageHandler_Ping.Message_ClientToServer_Ping>.write = WriteMessage_ClientToServer_Ping;
            Writer<global::VNetAssetUploadDownloadProgress>.write = _Write_VNetAssetUploadDownloadProgress;
            Writer<global::MessageHandler_Ping.Message_ServerToClient_Ping>.write = WriteMessage_ServerToClient_Ping;
            Writer<System.Collections.Generic.List<string>>.write = WriteList_string;
            Writer<System.Collections.Generic.List<int>>.write = WriteList_int;
            Writer<System.Collections.Generic.List<byte>>.write = WriteList_byte;
            Writer<System.Collections.Generic.List<global::VNetAssetUploadDownloadProgress>>.write = WriteList_VNetAssetUploadDownloadProgress;
            Writer<global::MessageHandler_Recolor.Message_ClientToServer_ColorUpdate>.write = WriteMessage_ClientToServer_ColorUpdate;
            Writer<global::MessageHandler_Recolor.ModelArtMeshColorState>.write = _Write_ModelArtMeshColorState;
            Writer<global::MessageHandler_Recolor.RecolorType>.write = _Write_RecolorType;
            Writer<System.Collections.Generic.List<UnityEngine.Color>>.write = WriteList_Color;
            Writer<global::MessageHandler_Recolor.Message_ServerToClient_ColorUpdate>.write = WriteMessage_ServerToClient_ColorUpdate;
            Writer<global::MessageHandler_SoundEffects.Message_ClientToServer_Sound>.write = WriteMessage_ClientToServer_Sound;
            Writer<global::MessageHandler_SoundEffects.SoundMessageType>.write = _Write_SoundMessageType;
            Writer<global::SoundPlaybackStarter>.write = _Write_SoundPlaybackStarter;
            Writer<global::MessageHandler_SoundEffects.Message_ServerToClient_Sound>.write = WriteMessage_ServerToClient_Sound;
            Writer<global::MessageHandler_UserKicked.Message_ServerToClient_UserKicked>.write = WriteMessage_ServerToClient_UserKicked;
            Writer<Mirror.Authenticators.VTSNetAuthenticator.AuthRequestMessage>.write = WriteAuthRequestMessage;
            Writer<Mirror.Authenticators.VTSNetAuthenticator.AuthResponseMessage>.write = WriteAuthResponseMessage;
            Writer<System.Collections.Generic.List<Mirror.Authenticators.VTSNetAuthenticator.SteamIDUserName>>.write = WriteList_SteamIDUserName;
            Writer<Mirror.Authenticators.VTSNetAuthenticator.SteamIDUserName>.write = WriteSteamIDUserName;

            // Reader registrations parallel the writers; a type needs both slots filled to make a
            // round trip.
            Reader<byte>.read = NetworkReaderExtensions.ReadByte;
            Reader<sbyte>.read = NetworkReaderExtensions.ReadSByte;
            Reader<char>.read = NetworkReaderExtensions.ReadChar;
            Reader<bool>.read = NetworkReaderExtensions.ReadBool;
            Reader<short>.read = NetworkReaderExtensions.ReadShort;
            Reader<ushort>.read = NetworkReaderExtensions.ReadUShort;
            Reader<int>.read = NetworkReaderExtensions.ReadInt;
            Reader<uint>.read = NetworkReaderExtensions.ReadUInt;
            Reader<long>.read = NetworkReaderExtensions.ReadLong;
            Reader<ulong>.read = NetworkReaderExtensions.ReadULong;
            Reader<float>.read = NetworkReaderExtensions.ReadFloat;
            Reader<double>.read = NetworkReaderExtensions.ReadDouble;
            Reader<decimal>.read = NetworkReaderExtensions.ReadDecimal;
            Reader<string>.read = NetworkReaderExtensions.ReadString;
            Reader<byte[]>.read = NetworkReaderExtensions.ReadBytesAndSize;
            Reader<ArraySegment<byte>>.read = NetworkReaderExtensions.ReadBytesAndSizeSegment;
            Reader<Vector2>.read = NetworkReaderExtensions.ReadVector2;
            Reader<Vector3>.read = NetworkReaderExtensions.ReadVector3;
            Reader<Vector3?>.read = NetworkReaderExtensions.ReadVector3Nullable;
            Reader<Vector4>.read = NetworkReaderExtensions.ReadVector4;
            Reader<Vector2Int>.read = NetworkReaderExtensions.ReadVector2Int;
            Reader<Vector3Int>.read = NetworkReaderExtensions.ReadVector3Int;
            Reader<Color>.read = NetworkReaderExtensions.ReadColor;
            Reader<Color32>.read = NetworkReaderExtensions.ReadColor32;
            Reader<Quaternion>.read = NetworkReaderExtensions.ReadQuaternion;
            Reader<Quaternion?>.read = NetworkReaderExtensions.ReadQuaternionNullable;
            Reader<Rect>.read = NetworkReaderExtensions.ReadRect;
            Reader<Plane>.read = NetworkReaderExtensions.ReadPlane;
            Reader<Ray>.read = NetworkReaderExtensions.ReadRay;
            Reader<Matrix4x4>.read = NetworkReaderExtensions.ReadMatrix4x4;
            Reader<Guid>.read = NetworkReaderExtensions.ReadGuid;
            Reader<Transform>.read = NetworkReaderExtensions.ReadTransform;
            Reader<GameObject>.read = NetworkReaderExtensions.ReadGameObject;
            Reader<NetworkIdentity>.read = NetworkReaderExtensions.ReadNetworkIdentity;
            Reader<NetworkBehaviour>.read = NetworkReaderExtensions.ReadNetworkBehaviour;
            Reader<NetworkBehaviour.NetworkBehaviourSyncVar>.read = NetworkReaderExtensions.ReadNetworkBehaviourSyncVar;
            Reader<Uri>.read = NetworkReaderExtensions.ReadUri;
            // Readers for Mirror's message types and this program's types, each paired with the
            // writer registered above.
            Reader<ReadyMessage>.read = ReadReadyMessage;
            Reader<NotReadyMessage>.read = ReadNotReadyMessage;
            Reader<AddPlayerMessage>.read = ReadAddPlayerMessage;
            Reader<SceneMessage>.read = ReadSceneMessage;
            Reader<SceneOperation>.read = ReadSceneOperation;
            Reader<CommandMessage>.read = ReadCommandMessage;
            Reader<RpcMessage>.read = ReadRpcMessage;
            Reader<SpawnMessage>.read = ReadSpawnMessage;
            Reader<ObjectSpawnStartedMessage>.read = ReadObjectSpawnStartedMessage;
            Reader<ObjectSpawnFinishedMessage>.read = ReadObjectSpawnFinishedMessage;
            Reader<ObjectDestroyMessage>.read = ReadObjectDestroyMessage;
            Reader<ObjectHideMessage>.read = ReadObjectHideMessage;
            Reader<EntityStateMessage>.read = ReadEntityStateMessage;
            Reader<NetworkPingMessage>.read = ReadNetworkPingMessage;
            Reader<NetworkPongMessage>.read = ReadNetworkPongMessage;
            Reader<global::MessageHandler_Chat.Message_ClientToServer_ChatMessage>.read = ReadMessage_ClientToServer_ChatMessage;
            Reader<global::VNetChatMessage>.read = _Read_VNetChatMessage;
            Reader<global::MessageHandler_Chat.Message_ServerToClient_ChatMessage>.read = ReadMessage_ServerToClient_ChatMessage;
            Reader<System.Collections.Generic.List<global::VNetChatMessage>>.read = ReadList_VNetChatMessage;
            Reader<global::MessageHandler_CollabParticipantUpdate.Message_ServerToClient_Participants>.read = ReadMessage_ServerToClient_Participants;
            Reader<System.Collections.Generic.List<ulong>>.read = ReadList_ulong;
            Reader<global::MessageHandler_CrossPin.Message_ClientToServer_CrossPin>.read = ReadMessage_ClientToServer_CrossPin;
            Reader<global::MessageHandler_CrossPin.VNetCrossPinData>.read = _Read_VNetCrossPinData;
            Reader<global::VNetItemPinData>.read = _Read_VNetItemPinData;
            Reader<System.Collections.Generic.List<UnityEngine.Vector3>>.read = ReadList_UnityEngine_Vector3;
            Reader<global::MessageHandler_CrossPin.Message_ServerToClient_CrossPin>.read = ReadMessage_ServerToClient_CrossPin;
            Reader<global::MessageHandler_FPS.Message_ServerToClient_FPS>.read = ReadMessage_ServerToClient_FPS;
            Reader<global::MessageHandler_ItemLoaded.Message_ClientToServer_ItemLoadUpdate>.read = ReadMessage_ClientToServer_ItemLoadUpdate;
            Reader<System.Collections.Generic.List<global::VNetItemMetadata>>.read = ReadList_VNetItemMetadata;
            Reader<global::VNetItemMetadata>.read = _Read_VNetItemMetadata;
            Reader<global::VNetAssetType>.read = _Read_VNetAssetType;
            Reader<global::VNetItemPositionState>.read = _Read_VNetItemPositionState;
            Reader<global::MessageHandler_ItemLoaded.Message_ServerToClient_FullParticipantItemStateUpdate>.read = ReadMessage_ServerToClient_FullParticipantItemStateUpdate;
            Reader<global::MessageHandler_ItemLoaded.Message_ServerToClient_SingleItemLoadUpdate>.read = ReadMessage_ServerToClient_SingleItemLoadUpdate;
            Reader<global::MessageHandler_ItemLoaded.Message_ClientToServer_RemoveItem>.read = ReadMessage_ClientToServer_RemoveItem;
            Reader<global::MessageHandler_ItemLoaded.Message_ServerToClient_RemoveItem>.read = ReadMessage_ServerToClient_RemoveItem;
            Reader<global::MessageHandler_ItemPosition.Message_ClientToServer_ItemPosition>.read = ReadMessage_ClientToServer_ItemPosition;
            Reader<System.Collections.Generic.List<global::VNetItemPositionState>>.read = ReadList_VNetItemPositionState;
            Reader<global::MessageHandler_ItemPosition.Message_ServerToClient_ItemPositionsUpdated>.read = ReadMessage_ServerToClient_ItemPositionsUpdated;
            // The outer reader reads each inner list through the
            // Reader<List<VNetItemPositionState>>.read slot registered just before it.
            Reader<System.Collections.Generic.List<System.Collections.Generic.List<global::VNetItemPositionState>>>.read = ReadList_List_VNetItemPositionState;
            Reader<global::MessageHandler_ItemUpdate.Message_ClientToServer_SharedAsset>.read = ReadMessage_ClientToServer_SharedAsset;
            Reader<global::VNetAssetShareResult>.read = _Read_VNetAssetShareResult;
            Reader<System.Collections.Generic.List<global::VNetAssetFile>>.read = ReadList_VNetAssetFile;
            Reader<global::VNetAssetFile>.read = _Read_VNetAssetFile;
            Reader<global::VNetAssetDownloadState>.read = _Read_VNetAssetDownloadState;
            Reader<global::MessageHandler_ItemUpdate.Message_ServerToClient_ReceivedSharedAsset>.read = ReadMessage_ServerToClient_ReceivedSharedAsset;
            Reader<global::MessageHandler_ItemUpdate.Message_ServerToClient_NewAssetInfoForClient>.read = ReadMessage_ServerToClient_NewAssetInfoForClient;
            Reader<System.Collections.Generic.List<global::VNetAssetShareResult>>.read = ReadList_VNetAssetShareResult;
            Reader<global::MessageHandler_ModelChanged.Message_ClientToServer_ModelChanged>.read = ReadMessage_ClientToServer_ModelChanged;
            Reader<global::MessageHandler_ModelChanged.Message_ServerToClient_ModelChanged>.read = ReadMessage_ServerToClient_ModelChanged;
            Reader<global::MessageHandler_ModelData.Message_ClientToServer_ModelStateData>.read = ReadMessage_ClientToServer_ModelStateData;
            Reader<global::MessageHandler_ModelData.VNetModelStateData>.read = _Read_VNetModelStateData;
            Reader<float[]>.read = ReadArray_float;
            Reader<System.Collections.Generic.List<global::MessageHandler_ModelData.VNetModelStateData_Live2DItem>>.read = ReadList_VNetModelStateData_Live2DItem;
            Reader<global::MessageHandler_ModelData.VNetModelStateData_Live2DItem>.read = _Read_VNetModelStateData_Live2DItem;
            Reader<global::MessageHandler_ModelData.VNetModelStateData_Live2DOtherModelState>.read = _Read_VNetModelStateData_Live2DOtherModelState;
            Reader<string[]>.read = ReadArray_string;
            Reader<global::MessageHandler_ModelData.Message_ServerToClient_ModelStateData>.read = ReadMessage_ServerToClient_ModelStateData;
            Reader<System.Collections.Generic.List<global::MessageHandler_ModelData.VNetModelStateData>>.read = ReadList_VNetModelStateData;
            Reader<global::MessageHandler_ModelSharing.Message_ClientToServer_ModelSharing>.read = ReadMessage_ClientToServer_ModelSharing;
            Reader<global::MessageHandler_Order.Message_ClientToServer_Order>.read = ReadMessage_ClientToServer_Order;
            Reader<global::MessageHandler_Order.Message_ServerToClient_Order>.read = ReadMessage_ServerToClient_Order;
            Reader<global::MessageHandler_Ping.Message_ClientToServer_Ping>.read = ReadMessage_ClientToServer_Ping;
            Reader<global::VNetAssetUploadDownloadProgress>.read = _Read_VNetAssetUploadDownloadProgress;
            Reader<global::MessageHandler_Ping.Message_ServerToClient_Ping>.read = ReadMessage_ServerToClient_Ping;
            Reader<System.Collections.Generic.List<string>>.read = ReadList_string;
            Reader<System.Collections.Generic.List<int>>.read = ReadList_int;
            Reader<System.Collections.Generic.List<byte>>.read = ReadList_byte;
            Reader<System.Collections.Generic.List<global::VNetAssetUploadDownloadProgress>>.read = ReadList_VNetAssetUploadDownloadProgress;
            Reader<global::MessageHandler_Recolor.Message_ClientToServer_ColorUpdate>.read = ReadMessage_ClientToServer_ColorUpdate;
            Reader<global::MessageHandler_Recolor.ModelArtMeshColorState>.read = _Read_ModelArtMeshColorState;
            Reader<global::MessageHandler_Recolor.RecolorType>.read = _Read_RecolorType;
            Reader<System.Collections.Generic.List<UnityEngine.Color>>.read = ReadList_Color;
            Reader<global::MessageHandler_Recolor.Message_ServerToClient_ColorUpdate>.read = ReadMessage_ServerToClient_ColorUpdate;
            Reader<global::MessageHandler_SoundEffects.Message_ClientToServer_Sound>.read = ReadMessage_ClientToServer_Sound;
            Reader<global::MessageHandler_SoundEffects.SoundMessageType>.read = _Read_SoundMessageType;
            Reader<global::SoundPlaybackStarter>.read = _Read_SoundPlaybackStarter;
            Reader<global::MessageHandler_SoundEffects.Message_ServerToClient_Sound>.read = ReadMessage_ServerToClient_Sound;
            Reader<global::MessageHandler_UserKicked.Message_ServerToClient_UserKicked>.read = ReadMessage_ServerToClient_UserKicked;
            Reader<Mirror.Authenticators.VTSNetAuthenticator.AuthRequestMessage>.read = ReadAuthRequestMessage;
            Reader<Mirror.Authenticators.VTSNetAuthenticator.AuthResponseMessage>.read = ReadAuthResponseMessage;
            Reader<System.Collections.Generic.List<Mirror.Authenticators.VTSNetAuthenticator.SteamIDUserName>>.read = ReadList_SteamIDUserName;
            // Last reader registration; SteamIDUserName entries inside InvitedUsers are read
            // through this slot.
            Reader<Mirror.Authenticators.VTSNetAuthenticator.SteamIDUserName>.read = ReadSteamIDUserName;
        }
    }
}
