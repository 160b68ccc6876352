/*
 * Walks connected track from a starting connection, skips an offset, then collects up to a given
 * distance. Each visited connection and junction point is stored with start and end positions in
 * three parallel lists. Recalculate saves the previous nodes first, so a later UpdateDiff call can
 * report which nodes were added or removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Railroad {
	public class Segments : ReadonlySegments {
		/// <summary>
		/// Index i in nodes, starts and ends describes the same entry, so every change must touch
		/// all three.
		/// </summary>
		private readonly List<Node> nodes = new List<Node>();
		private readonly List<Node> oldNodes = new List<Node>();
		private readonly List<Node> addedNodes = new List<Node>();
		private readonly List<Node> removedNodes = new List<Node>();
		private bool diffUpdated;

		private readonly List<float> starts = new List<float>();
		private readonly List<float> ends = new List<float>();

		public List<Node> Nodes => nodes;
		public List<float> Starts => starts;
		public List<float> Ends => ends;

		public List<Node> AddedNodes => addedNodes;
		public List<Node> RemovedNodes => removedNodes;

		/// <summary>
		/// first, when given, is placed at the head with a zero range. offset is used up across
		/// connections before collecting begins.
		/// </summary>
		public void Recalculate(Connection node, float offset, float distance, Point towards,
			Node first = null) {
			oldNodes.Clear();
			diffUpdated = false;

			oldNodes.AddRange(nodes);
			Clear();

			if (first != null) {
				nodes.Add(first);
				starts.Add(0);
				ends.Add(0);
			}

			if(node == null)
				return;

			var target = towards;
			if (distance <= 0)
				return;

			var remaining = offset;
			var toCalculate = distance;

			do {
				var nlen = node.Length;
				// length holds the offset still left on entry. It becomes the position inside the
				// connection where the offset runs out, and it is 0 on later connections.
				var length = remaining;

				if (remaining > 0)
					if (nlen < remaining) {
						remaining -= nlen;
					}
					else {
						nlen -= remaining;
						remaining = 0f;
					}

				if (remaining <= 0) {
					var segmentLength = Math.Min(toCalculate, nlen);
					float start, end;

					// Heading toward EndPoints[0], positions are measured back from the far end.
					// Example: with Length 10, offset 1 and distance 4, this gives 5 to 9; the
					// other way it gives 1 to 5.
					if (target == node.EndPoints[0]) {
						end = node.Length - length;
						start = end - segmentLength;
					} else {
						start = length;
						end = start + segmentLength;
					}

					Add(node, start, end);

					toCalculate -= segmentLength;

					// A junction point is added as a zero-length entry only while distance is
					// still left to collect.
					if (target != null && toCalculate > 0)
						Add(target, 0, 0.000f);
				}

				if (target != null) {
					// Crosses the point to the next connection, then finds the point beyond it to
					// use as the new target.
					var next = target.GetNextInPath(node);
					if (next != null)
						target = next.GetNextInPath(target);

					node = next;
				}
			} while (node != null && toCalculate > 0);
		}

		public void UpdateDiff() {
			addedNodes.Clear();
			removedNodes.Clear();
			// Contains is a linear search, so this diff is quadratic in path size.
			foreach (var old in oldNodes)
				if (!nodes.Contains(old)) {
					removedNodes.Add(old);
				}

			foreach (var node in nodes)
				if (!oldNodes.Contains(node)) addedNodes.Add(node);

			diffUpdated = true;
		}

		public void Clear() {
			nodes.Clear();
			ends.Clear();
			starts.Clear();
		}

		public int Count => Nodes.Count;
		public float Length(int idx) => ends[idx] - starts[idx];

		private void Add(Node node, float start, float end) {
			if (node == null)
				throw new ArgumentNullException(nameof(node));

			nodes.Add(node);
			starts.Add(start);
			ends.Add(end);
		}

		public void Reverse() {
			nodes.Reverse();
			starts.Reverse();
			ends.Reverse();
		}

		private bool Equals(Segments other) {
			return nodes.SequenceEqual(other.nodes) && starts.SequenceEqual(other.starts) &&
			       ends.SequenceEqual(other.ends);
		}

		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != GetType()) return false;
			return Equals((Segments) obj);
		}

		public override int GetHashCode() {
			unchecked {
				var hashCode = nodes != null ? nodes.GetHashCode() : 0;
				hashCode = (hashCode * 397) ^ (starts != null ? starts.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (ends != null ? ends.GetHashCode() : 0);
				return hashCode;
			}
		}
	}
}
