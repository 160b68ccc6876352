/*
 * Keeps every rail network node in one dictionary keyed by node name, with separate lists for
 * semaphores, coach yards and auto blocks. AddNode, RemoveNode and Clear keep the dictionary and
 * those lists in step. Prefab addresses registered per node type decide which nodes get a board
 * placeable. The nested SavedNodeRepository snapshots all nodes for saving. Restoring them takes
 * three steps in order: LoadItems rebuilds and links the nodes, LoadState applies their saved
 * state by name, and the PlaceBoardNodes coroutine spawns their prefabs and refreshes the visuals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Controller;
using Game.Placeables;
using Game.Railroad;
using UnityEngine;
using Utils;

namespace Game
{
    public class NodeRepository : AbstractController, INodeRepository
    {
        /// <summary>
        /// Static, so one counter is shared by every repository instance; Clear resets it to 0.
        /// </summary>
        public static int NodeNum = 0;

        /// <summary>
        /// Set to true only at the end of SavedNodeRepository.LoadItems, and reset to false by
        /// Clear.
        /// </summary>
        public bool InitializedByLoad { get; private set; }

        /// <summary>
        /// Maps an exact runtime node type to a prefab address. A subclass does not inherit its
        /// base class's entry, because lookups use node.GetType().
        /// </summary>
        private readonly Dictionary<Type, string> prefabAddresses = new Dictionary<Type, string>();
        private readonly Dictionary<string, Node> nodes = new Dictionary<string, Node>();
        private readonly List<Semaphore> semaphores = new List<Semaphore>();
        private readonly List<CoachYard> coachYards = new List<CoachYard>();
        private readonly List<AutoBlock> autoBlocks = new List<AutoBlock>();

        public void RegisterPrefab(Type type, string prefabAddress)
        {
            prefabAddresses[type] = prefabAddress;
        }

        /// <summary>
        /// Returns null for node types with no registered prefab, and PlaceBoardNodes skips those
        /// nodes.
        /// </summary>
        public RailroadNodePlaceable GetPlaceable(Node node)
        {
            if (!prefabAddresses.ContainsKey(node.GetType()))
            {
                return null;
            }
            string prefabAddress = prefabAddresses[node.GetType()];
            return new RailroadNodePlaceable(node, prefabAddress);
        }
        
        // Node Repository Helper
        public Node GetNodeByName(string nodeName)
        {
            // Logs a warning and returns null on a miss rather than throwing, so callers must
            // check for null.
            if (nodes.ContainsKey(nodeName))
            {
                return nodes[nodeName];
            }

            UnityEngine.Debug.LogWarning("Node " + nodeName + " not found.");
            return null;
        }

        /// <summary>
        /// Matches by name only, so a different node object with the same name also counts as
        /// contained.
        /// </summary>
        public bool Contains(Node node)
        {
            return nodes.ContainsKey(node.Name);
        }

        public bool Contains(string nodeName)
        {
            return nodes.ContainsKey(nodeName);
        }

        public void AddNode(Node node)
        {
            // A second node with an existing name replaces the first one in the dictionary after a
            // warning, so Add below cannot throw.
            if (nodes.ContainsKey(node.Name))
            {
                UnityEngine.Debug.LogWarning("Node: " + node.Name + " is already in node repository");
                nodes.Remove(node.Name);
            }
            nodes.Add(node.Name, node);

            // One node can fall into several typed lists if it derives from more than one of these
            // types.
            if (node is Semaphore semaphore)
            {
                semaphores.Add(semaphore);
            }
            if (node is CoachYard coachYard)
            {
                coachYards.Add(coachYard);
            }
            if (node is AutoBlock autoBlock)
            {
                autoBlocks.Add(autoBlock);
            }
        }

        /// <summary>
        /// Throws ArgumentException for a name that is not stored.
        /// </summary>
        public void RemoveNode(Node node)
        {
            if (!nodes.ContainsKey(node.Name))
            {
                throw new ArgumentException("Node: " + node.Name + " not found in node repository");
            }
            nodes.Remove(node.Name);
            
            // Each typed list drops the node, as in Clear.
            if (node is Semaphore semaphore)
            {
                semaphores.Remove(semaphore);
            }
            if (node is CoachYard coachYard)
            {
                coachYards.Remove(coachYard);
            }
            if (node is AutoBlock autoBlock)
            {
                autoBlocks.Remove(autoBlock);
            }
            // The removed node has already left the semaphore list, so only the remaining
            // semaphores are notified.
            if (node is Connection connection)
            {
                // Signal to the semaphores that this connection is gone
                foreach (Semaphore sem in semaphores)
                {
                    sem.OnConnectionBulldozed(connection);
                }
            }

            // Destroy runs last, after the node is gone from every collection and any
            // notifications are sent.
            node.Destroy();
        }

        public void Clear()
        {
            InitializedByLoad = false;
            foreach (KeyValuePair<string, Node> node in nodes)
            {
                node.Value.Destroy();
            }
            nodes.Clear();
            semaphores.Clear();
            coachYards.Clear();
            autoBlocks.Clear();
            // Clear destroys every node, empties all collections and resets the shared counter,
            // leaving the repository as if newly made.
            NodeNum = 0;
        }

        /// <summary>
        /// Builds a new list on each call, so callers can change it without touching the
        /// repository.
        /// </summary>
        public List<Node> GetNodes()
        {
            return nodes.Values.ToList();
        }

        /// <summary>
        /// Returns the live internal list, not a copy, and the same holds for GetCoachYards and
        /// GetAutoBlocks.
        /// </summary>
        public List<Semaphore> GetSemaphores()
        {
            return semaphores;
        }

        public List<CoachYard> GetCoachYards()
        {
            return coachYards;
        }

        public List<AutoBlock> GetAutoBlocks()
        {
            return autoBlocks;
        }

        /// <summary>
        /// Has no cached list and scans all nodes on each call.
        /// </summary>
        public List<MaintenanceDepot> GetMaintenanceDepots()
        {
            return nodes.Values.OfType<MaintenanceDepot>().ToList();
        }

        /// <summary>
        /// Finds the connection covering a grid cell. A midpoint between two consecutive points, or
        /// an interior point, returns at once. A match on an end point is kept only as a fallback.
        /// Take the points (0,0),(1,0),(2,0): cell (0.5,0) hits the first midpoint, (1,0) is
        /// interior, and (0,0) is an end point. A later connection that passes through (0,0) in its
        /// interior would still win over that end point.
        /// </summary>
        public Connection GetConnectionAt(Vector2 cell)
        {
            Connection atEndPoint = null;
            foreach (Connection connection in nodes.Values.OfType<Connection>())
            {
                // Bending connections use every point on their line; all others use only their end
                // points.
                List<Vector2> points = (connection as IBendingConnection)?.BendingLine?.AllGridPoints
                                       ?? connection.EndPointGridPoints.ToList();
                for (int i = 0; i < points.Count; i++)
                {
                    // Vectors are compared with ==, so the midpoint has to land on the cell
                    // exactly.
                    if (i + 1 < points.Count && (points[i] + points[i + 1]) * 0.5f == cell)
                        return connection;
                    if (points[i] != cell)
                        continue;
                    if (i > 0 && i < points.Count - 1)
                        return connection;
                    // Only the first connection found at an end point is kept.
                    atEndPoint ??= connection;
                }
            }

            return atEndPoint;
        }
        
        [Serializable]
        public class SavedNodeRepository
        {
            private readonly List<SavedNodeFull> nodes;
            [MessagePack.IgnoreMember] public List<SavedNodeFull> Nodes => nodes;

            // Stores flag for if the repository has saved rail network nodes
            private bool? railNetworkDataSaved;
            
            private SavedNodeRepository()
            {
                // Do not use this constructor.
                // Added to avoid a compiler warning.
            }

            /// <summary>
            /// Holds one SavedNodeFull per stored node and marks the data as present.
            /// </summary>
            public SavedNodeRepository(NodeRepository nodeRepository)
            {
                nodes = nodeRepository.nodes.Values.Select(node => new SavedNodeFull(node)).ToList();
                railNetworkDataSaved = true;
            }

            public void LoadItems(NodeRepository nodeRepository)
            {
                // Nodes are only rebuilt when the flag is exactly true. The public constructor
                // sets it, while the private constructor leaves it null.
                if (railNetworkDataSaved == true)
                {
                    // Need to first create all the nodes before linking their virtual links together
                    foreach (SavedNodeFull savedNode in nodes)
                    {
                        Node node = savedNode.Create();
                        nodeRepository.AddNode(node);
                    }
                    // Link all the virtual links together
                    foreach (SavedNodeFull savedNode in nodes)
                    {
                        savedNode.Link();
                    }

                    // then do manipulations that need to happen immediately after linked
                    foreach (SavedNodeFull savedNode in nodes) 
                    {
                        savedNode.AfterLinked();
                    }

                    // Set only after all three passes, so a true value means nodes were created,
                    // linked and post-processed.
                    nodeRepository.InitializedByLoad = true;
                }
            }

            public void LoadState(NodeRepository nodeRepository)
            {
                foreach (SavedNodeFull savedNode in nodes)
                {
                    // The stored name is rewritten first, so older saves still resolve to the
                    // current node names.
                    savedNode.Name = SavedNodeNameReference.FixOldNames(savedNode.Name);
                    // A node missing from the board is skipped. This produces two warnings, one
                    // here and one from GetNodeByName.
                    Node node = GetSavedNode(nodeRepository, savedNode.Name);
                    if (node != null)
                    {
                        savedNode.LoadState(node, nodeRepository);
                    }
                }
            }

            /// <summary>
            /// Coroutine. It starts every placement task at once and then waits for all of them to
            /// finish together.
            /// </summary>
            public IEnumerator PlaceBoardNodes(NodeRepository nodeRepository)
            {
                List<System.Threading.Tasks.Task<GameObject>> tasks = new List<System.Threading.Tasks.Task<GameObject>>();
                if (railNetworkDataSaved == true)
                {
                    // Send call to create prefab for each node
                    foreach (Node node in nodeRepository.nodes.Values)
                    {
                        RailroadNodePlaceable placeable = nodeRepository.GetPlaceable(node);
                        if (placeable.NotNull())
                        {
                            tasks.Add(Context.Ctx.Deps.PlaceableController.PlaceTask(placeable));
                        }
                    }
                }

                // Runs even when nothing was queued. The refresh below therefore runs in every
                // case, also when the flag is not true.
                yield return System.Threading.Tasks.Task.WhenAll(tasks).AsIEnumerator();

                // Refresh the visuals
                foreach (Node node in nodeRepository.nodes.Values)
                {
                    // Only nodes that ended up with a board node are refreshed.
                    if (node.BoardNode.NotNull())
                    {
                        node.BoardNode.Refresh();
                    }
                }
            }

            private Node GetSavedNode(NodeRepository nodeRepository, string name)
            {
                Node node = nodeRepository.GetNodeByName(name);
                if (node == null)
                {
                    Debug.LogWarning("Saved node not found in loaded board: " + name);
                    return null;
                }
                
                return node;
            }
        }
    }
}
