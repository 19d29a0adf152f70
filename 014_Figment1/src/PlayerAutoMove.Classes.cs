/*
 * Defines the data that auto-movement consumes: a path of positioned and rotated nodes with a
 * cursor, movement settings, an optional sender and a completion callback. It also defines binary
 * read and write, which store the sender and callback by identifier, with -1 standing for none.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.LegacyManagers;
using ZaldeLix.State;
using UnityEngine;

public sealed partial class PlayerAutoMove
{
	public interface IPlayerAutoMoveCallbackHandler : IIdentifiable
	{
		void AutoMoveFinished(bool success);
	}

	/// <summary>
	/// Path is a value type, so any caller that advances the cursor must store the changed copy
	/// back.
	/// </summary>
	public struct Path
	{
		public IIdentifiable sender;

		public PathNode[] path;

		public float speed;

		public float celleration;

		public float rotationSpeed;

		public IPlayerAutoMoveCallbackHandler callbackHandler;

		public int index;

		public PathNode Last
		{
			get
			{
				// Returns the node before the cursor, or the first node while the cursor is at 0.
				int lastIndex = ((index > 0) ? (index - 1) : 0);
				return path[lastIndex];
			}
		}

		public PathNode Current => path[index];

		public bool IsLastPoint => index >= path.Length - 1;

		public Path(PathNode[] path, IIdentifiable sender, float speed, float celleration, float rotationSpeed, IPlayerAutoMoveCallbackHandler callbackHandler)
		{
			this.sender = sender;
			this.speed = speed;
			this.celleration = celleration;
			this.rotationSpeed = rotationSpeed;
			this.path = path;
			index = 0;
			this.callbackHandler = callbackHandler;
		}

		/// <summary>
		/// Advances the cursor and reports whether it still addresses a node. The index stays past
		/// the end when this returns false.
		/// </summary>
		public bool MoveNext()
		{
			index++;
			if (index >= 0)
			{
				return index < path.Length;
			}
			return false;
		}

		public void InvokeCallback(bool targetReached)
		{
			IPlayerAutoMoveCallbackHandler playerAutoMoveCallbackHandler = callbackHandler;
			if (playerAutoMoveCallbackHandler != null)
			{
				// Clears the handler before calling it, so this copy of the path reports
				// completion only once.
				callbackHandler = null;
				playerAutoMoveCallbackHandler.AutoMoveFinished(targetReached);
			}
		}

		public static Path Read(IReader reader)
		{
			short senderId = reader.ReadInt16();
			IIdentifiable sender = null;
			if (senderId != -1)
			{
				sender = IdentifiableManager.Get<IIdentifiable>(senderId);
				if (sender == null)
				{
					Debug.LogWarning("PlayerAutoMove Sender could not be fetched");
				}
			}
			// The node count is stored in a single byte.
			int nodeCount = reader.ReadByte();
			PathNode[] nodes = new PathNode[nodeCount];
			for (int i = 0; i < nodeCount; i++)
			{
				nodes[i] = PathNode.Read(reader);
			}
			float speed = reader.ReadSingle();
			float celleration = reader.ReadSingle();
			float rotationSpeed = reader.ReadSingle();
			short callbackId = reader.ReadInt16();
			IPlayerAutoMoveCallbackHandler callbackHandler = null;
			if (callbackId != -1)
			{
				callbackHandler = IdentifiableManager.Get<IPlayerAutoMoveCallbackHandler>(callbackId);
				if (callbackHandler == null)
				{
					Debug.LogErrorFormat("Callbackhandler with identifier {0} could not be fetched", callbackId);
				}
			}
			// Consumes the stored cursor; the rebuilt path starts again at its first node.
			reader.ReadInt16();
			return new Path(nodes, sender, speed, celleration, rotationSpeed, callbackHandler);
		}

		public void Write(IWriter writer)
		{
			writer.Write(sender?.Identifier ?? (short)(-1));
			writer.WriteByte(path.Length);
			for (int i = 0; i < path.Length; i++)
			{
				path[i].Write(writer);
			}
			writer.Write(speed);
			writer.Write(celleration);
			writer.Write(rotationSpeed);
			writer.Write(callbackHandler?.Identifier ?? (short)(-1));
			writer.WriteInt16(index);
		}
	}

	public struct PathNode
	{
		/// <summary>
		/// Raises the node by the player's skin width; auto-movement aims at this point rather than
		/// at the raw position.
		/// </summary>
		public Vector3 SkinnedPosition => Position.AddY(PlayerManager.SkinWidth);

		public Vector3 Position { get; set; }

		public Quaternion Rotation { get; set; }

		public PathNode(Vector3 position, Quaternion rotation)
		{
			this = default(PathNode);
			Position = position;
			Rotation = rotation;
		}

		public static PathNode Read(IReader reader)
		{
			return new PathNode(reader.ReadVector3(), reader.ReadQuaternion());
		}

		public void Write(IWriter writer)
		{
			writer.Write(Position);
			writer.Write(Rotation);
		}
	}
}
