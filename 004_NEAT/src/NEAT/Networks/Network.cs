/*
 * Turns a NEAT genotype into a network that can be run, and evaluates it in several ways. The
 * genotype constructor builds nodes and enabled connections and then tests the graph for cycles
 * layer by layer. If the graph is acyclic, it sorts the connections so each one comes after every
 * connection into its source, and compiles them into a flat list of four-int operations over a
 * shared table of doubles. ActivateOperations copies sensor outputs into that table, rescales the
 * weights per target node, runs the operations in order and copies the results back to the output
 * nodes. Activate, ActivateOnce, Activate2 and Activate3 work directly on the nodes' InputSum and
 * OutputLevel instead, and ActivateOnce relies on the sorted connection order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

using NEAT.Exceptions;
using NEAT.Enums;
using NEAT.Genetics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;

namespace NEAT.Networks
{
    /// <summary>
    /// Holds its own node and connection lists. NodeList and ConnectionList hand out those same
    /// list objects, so every activation method changes state that callers can see.
    /// </summary>
    public class Network
    {
        /// <summary>
        /// The compiled program. Each entry is [operation code, first operand slot, second operand
        /// slot, result slot] into storedValues. initializeByteCodeNetwork fills it once, and
        /// ActivateOperations runs it front to back.
        /// </summary>
        private List<int[]> allOperations = new List<int[]>();
        private int hiddenNodeCount = 0;

        /// <summary>
        /// Set to true by the genotype constructor when checkRecurrent finds a cycle. In that case
        /// no byte code is built and ActivateOnce throws. The field is public and writable, so
        /// callers can also change it directly.
        /// </summary>
        public bool verifiedRecurrent = false;

        /// <summary>
        /// Starts empty; nodes and connections come from AddNode and AddConnection. No byte code is
        /// built, and ActivateOnce then follows connections in the order they were added.
        /// </summary>
        public Network()
        {
            nodeList = new List<NetworkNode>();
            connectionList = new List<NetworkConnection>();
        }

        /// <summary>
        /// Compiles the sorted connection list into allOperations over storedValues. Target nodes
        /// are taken in the order their values become ready. For each target it emits one multiply
        /// per incoming connection (source value times weight into a fresh slot), folds those
        /// products into the last one, and applies the node's activation in place. Example: a
        /// hidden node fed by sensors S1 and S2, compiled first, gives S1 in slot 0, weight in 1,
        /// product in 2, S2 in 3, weight in 4, product in 5, then 2+5 into 5 and the activation on
        /// 5.
        /// </summary>
        private void initializeByteCodeNetwork()
        {
            // Despite its name, this maps each target node to its incoming connections, kept in
            // sorted order.
            Dictionary<NetworkNode, List<NetworkConnection>> nodesAndSourceConnections = new Dictionary<NetworkNode, List<NetworkConnection>>();
            List<NetworkNode> nodesInNetwork = new List<NetworkNode>();
            Dictionary<NetworkNode, List<int[]>> nodeMathLocations = new Dictionary<NetworkNode, List<int[]>>();
            // Maps each sensor to every slot that must be loaded with its OutputLevel. A sensor
            // that is never a target gets its own slot for each connection leaving it.
            inputLocations = new Dictionary<NetworkNode, List<int>>();

            // Every operation is [code, a, b, result]; opCode, op1, op2 and op3 below index into
            // it.
            int operationSize = 4;

            // With no connections there is no first target, so it starts as null.
            NetworkNode targetNode = connectionList.Count > 0 ? connectionList[0].Target : null;

            // Maps each node to the slot holding its latest computed value. The 0 added here is
            // replaced when the node's first incoming connection is compiled. After its last
            // incoming connection it points at the node's final value.
            Dictionary<NetworkNode, int> nodesMappingToStoredValue = new Dictionary<NetworkNode, int>();

            //firstly group together any operations using the same target node, then put together their results
            foreach (NetworkConnection conn in connectionList)
            {
                // nodesInNetwork holds targets in the order of their last incoming connection.
                // Because the list is sorted, that is the order in which node values become ready.
                if (!nodesInNetwork.Contains(conn.Target))
                {
                    nodesInNetwork.Add(conn.Target);
                    nodesMappingToStoredValue.Add(conn.Target, 0);  
                }
                else
                {
                    nodesInNetwork.Remove(conn.Target);
                    nodesInNetwork.Add(conn.Target);
                }
                if (!nodesAndSourceConnections.ContainsKey(conn.Target))
                    nodesAndSourceConnections.Add(conn.Target, new List<NetworkConnection>());
                nodesAndSourceConnections[conn.Target].Add(conn);
                targetNode = conn.Target;
            }

            // Holds targets whose incoming connections are all compiled. A source found here is
            // read from its final slot instead of getting a new input slot.
            List<NetworkNode> nodesCovered = new List<NetworkNode>();

            // Each connection takes two slots when its source is covered (weight, product) and
            // three otherwise (source value, weight, product), so three per connection is an upper
            // bound. Columns: 0 is the value; 1 and 2 hold the target and source NodeID on weight
            // rows only; 3 and 4 hold the positive and negative weight totals written by
            // performNormalize.
            storedValues = new double[connectionList.Count * 3, 5];

            int opCode, op1, op2, op3;
            opCode = 0;
            op1 = 1;
            op2 = 2;
            op3 = 3;

            outputLocations = new Dictionary<int, NetworkNode>();

            int iter = 0;
            // The next free row in storedValues; it only ever grows.
            int storedVarNo = 0;

            //i'll comment on this part as it is the one where the magic happens
            foreach (NetworkNode node in nodesInNetwork) //for each node currently covered
            {
                List<NetworkConnection> connectsToNode = nodesAndSourceConnections[node]; //get the list of connects covering
                List<int> opLocations = new List<int>(); //list for temporarily storing found operations

                for (int conni = 0; conni < connectsToNode.Count; conni++)
                {
                    NetworkConnection conn = connectsToNode[conni];

                    int[] operation = new int[operationSize]; //creat a new operation
                    operation[opCode] = (int)Enums.Operations.Multi; //for every connection, we are going to want to multiply the weight of the connection..

                    // A covered source already has a slot holding its final value, so only a
                    // weight slot and a product slot are allocated here.
                    if (nodesCovered.Contains(conn.Source)) //then we can register it in the node mapping index
                    {
                        operation[op1] = nodesMappingToStoredValue[conn.Source];
                        // Weight rows are the only rows whose columns 1 and 2 are set.
                        // performNormalize uses that to tell them apart from value and product
                        // rows, which keep 0 there.
                        operation[op2] = storedVarNo; storedValues[storedVarNo, 0] = conn.Weight;
                        storedValues[storedVarNo, 1] = conn.Target.NodeID;
                        storedValues[storedVarNo, 2] = conn.Source.NodeID;
                        storedValues[storedVarNo, 3] = 0;
                        storedValues[storedVarNo, 4] = 0;
                        storedVarNo++;
                    }
                    else //we need to create a new node mapping index and space in the stored values index
                    {
                        // An uncovered source gets its own operand slot. For a sensor,
                        // ActivateOperations fills that slot on every run through inputLocations.
                        operation[op1] = storedVarNo;
                        if (conn.Source.Type == NetworkNodeType.Sensor)
                        { //if its a sensor node, we won't have to change the stored values during runtime so we won't need to keep a mapping for it..
                            if (!inputLocations.ContainsKey(conn.Source))
                                inputLocations.Add(conn.Source, new List<int>());
                            inputLocations[conn.Source].Add(storedVarNo);
                        }
                        storedVarNo++;
                        operation[op2] = storedVarNo;
                        storedValues[storedVarNo, 0] = conn.Weight;
                        storedValues[storedVarNo, 1] = conn.Target.NodeID;
                        storedValues[storedVarNo, 2] = conn.Source.NodeID;
                        storedValues[storedVarNo, 3] = 0;
                        storedValues[storedVarNo, 4] = 0;
                        storedVarNo++;
                    }

                    operation[op3] = storedVarNo; //also set up the output location
                    opLocations.Add(storedVarNo); //store it here for use in the next operations..
                    // This is updated per connection, so once the loop ends the node maps to
                    // lastOpLoc, the slot that ends up holding its activated value.
                    nodesMappingToStoredValue[node] = opLocations.Last(); //also make sure to register what node the most recent operation maps to
                    storedVarNo++;
                    allOperations.Add(operation); //save the multi operation

                    if (conni == connectsToNode.Count - 1)
                    { //if its the end of the operations covering the connection..
                        int lastOpLoc = opLocations.Last(); //get the final mapping location
                        // Every earlier product is combined into the last one. With products in
                        // slots 2, 5 and 8, this emits 2 op 8 into 8 and then 5 op 8 into 8. A
                        // node with a single incoming connection gets no combining operation.
                        for (int i = 0; i < opLocations.Count - 1; i++)
                        { //point all the mutliplied values to that output location
                            operation = new int[operationSize]; //..or we could add them if activation type is of matter
                            // A Mult target multiplies its weighted inputs together, giving the
                            // same product multActivationFunction forms from node objects.
                            operation[opCode] = conn.Target.ActivationType == NodeActivationType.Mult ? (int)Enums.Operations.Multi : (int)Enums.Operations.Addition; //we are simply summing the weights covering the connection
                            operation[op1] = opLocations[i];
                            operation[op2] = lastOpLoc;
                            operation[op3] = lastOpLoc;
                            allOperations.Add(operation);
                        }
                        // Mult targets get no activation operation, so their value is the product
                        // alone.
                        if (!(conn.Target.ActivationType == NodeActivationType.Mult))
                        {
                            // according to the activation type, we are going to add the respective opcodes
                            operation = new int[operationSize];
                            // performOp applies activation codes to slot op1 in place, so all
                            // three operands name the same slot.
                            operation[opCode] = codeForActivationFunction(conn.Target.ActivationType);
                            operation[op1] = lastOpLoc;
                            operation[op2] = lastOpLoc; //not needed
                            operation[op3] = lastOpLoc;

                            allOperations.Add(operation);
                        }
                        

                        // Only Output nodes are recorded here; ActivateOperations copies the value
                        // in lastOpLoc to their OutputLevel after running the program.
                        if (node.Type == NetworkNodeType.Output)
                        { //if its an output node then its simple, store the location where the summed value is..
                            outputLocations.Add(lastOpLoc, node);
                        }
                    }
                }
                // A node is marked only after all its incoming connections are compiled, so
                // targets compiled later that use it as a source read its final slot.
                if(!nodesCovered.Contains(node)) //at the end of the node sequence, we can mark it as having been covered..
                {
                    nodesCovered.Add(node);
                }
            }
        }

        /// <summary>
        /// Maps an activation type to the operation code performOp switches on; an unlisted type
        /// throws NotImplementedException. initializeByteCodeNetwork calls it only for non-Mult
        /// targets.
        /// </summary>
        private int codeForActivationFunction(NodeActivationType nodeActivationType)
        {
            switch (nodeActivationType)
            {
                case NodeActivationType.Gaussian:
                    return (int)Enums.Operations.Gaussian;
                case NodeActivationType.Linear:
                    return (int)Enums.Operations.Linear;
                case NodeActivationType.Mult:
                    return (int)Enums.Operations.ActMult;
                case NodeActivationType.Sigmoid:
                    return (int)Enums.Operations.Sigmoid;
                case NodeActivationType.SigmoidPitched:
                    return (int)Enums.Operations.SigmoidPitched;
                case NodeActivationType.Sine:
                    return (int)Enums.Operations.Sine;
                case NodeActivationType.Threshhold:
                    return (int)Enums.Operations.Threshhold;
                default:
                    throw new NotImplementedException("Never seen that activation type before, error in ANN operations translation");
            }
        }

        /// <summary>
        /// Performact one timestep of the network
        /// </summary>
        /// <remarks>
        /// This currently cannot be activated recurrently
        /// </remarks>
        public void ActivateOperations()
        {
            //load in the input values
            foreach (var pair in inputLocations)
            {
                // Works only after the genotype constructor has compiled an acyclic network,
                // because inputLocations is assigned nowhere else. One sensor may fill several
                // slots, one for each connection compiled from it.
                for (int i = 0; i < pair.Value.Count; i++)
                {
                    storedValues[pair.Value[i], 0] = pair.Key.OutputLevel;
                }
            }
            // Rescales the weight rows on every run. After the first call, each target's positive
            // weights total 1 and its negative weights total −1, so later calls divide by 1 and
            // leave the weights unchanged.
            performNormalize(ref storedValues);
            // Order matters: the list was emitted so each slot is written before any operation
            // reads it, and activation operations overwrite their slot in place.
            for (int i = 0; i < allOperations.Count; i++)
            {
                performOp(allOperations[i], 0, ref storedValues);
            }
            //write the output to the output nodes
            foreach (var pair in outputLocations)
            {
                // Column 0 of the slot holds the node's activated value; for Linear or Mult
                // outputs it is the raw sum or product.
                pair.Value.OutputLevel = storedValues[pair.Key, 0];
            }
        }


        /// <summary>
        /// Scans column 0, the value column, of every row for an exact match with ID.
        /// </summary>
        bool Contains(double[,] myArray, int ID)
        {
            for (int i = 0; i < myArray.GetLength(0); i++)
            {
                if (myArray[i, 0] == ID)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rescales every weight row (a row with a nonzero target ID in column 1) by the total of
        /// same-signed weights into the same target. Positive weights are divided by the positive
        /// total, and zero or negative ones by the absolute value of the negative total. Example:
        /// target 7 with weights 2, 6, −1 and −3 has totals 8 and −4, and the new weights are 0.25,
        /// 0.75, −0.25 and −0.75. Columns 3 and 4 receive those totals.
        /// </summary>
        private static void performNormalize(ref double[,] storedValues)
        {
            // Both dictionaries are keyed by target NodeID. One holds the running total of
            // positive weights into that target; the other holds the total of zero or negative
            // weights.
            Dictionary<int, double> storedPositive = new Dictionary<int, double>();
            Dictionary<int, double> storedNegs = new Dictionary<int, double>();

            for (int i = 0; i < storedValues.GetLength(0); i++)
            {
                    double tmpV = 0, tmpV2 = 0;
                    // The first two branches only add to a total that already exists; the third
                    // creates it. Rows with 0 in column 1, which are the value and product rows,
                    // fall through all three.
                    if (storedValues[i, 0] > 0 && storedPositive.ContainsKey((int)storedValues[i, 1]))
                    {
                        storedPositive.TryGetValue((int)storedValues[i, 1], out tmpV);
                        tmpV += storedValues[i, 0];
                        storedPositive[(int)storedValues[i, 1]] = tmpV;
                        tmpV = 0;
                        tmpV2 = 0;
                    }
                    else if (storedValues[i, 0] <= 0 && storedNegs.ContainsKey((int)storedValues[i, 1]))
                    {
                        storedNegs.TryGetValue((int)storedValues[i, 1], out tmpV2);
                        tmpV2 += storedValues[i, 0];
                        storedNegs[(int)storedValues[i, 1]] = tmpV2;
                        tmpV2 = 0;
                        tmpV = 0;
                    }
                    else if (storedValues[i, 1] != 0)
                    {
                        // A zero weight counts as negative. It is added to storedNegs and later
                        // divided by the negative total, so it stays zero.
                        if (storedValues[i, 0] <= 0)
                        {
                            storedNegs.Add((int)storedValues[i, 1], storedValues[i, 0]);
                        }
                        else
                        {
                            storedPositive.Add((int)storedValues[i, 1], storedValues[i, 0]);
                        }
                    }
            }

            //pass back over finding maximums and associate them with the outputs
            foreach (KeyValuePair<int, double> pair in storedNegs)
            {
                // Rows whose source ID equals this key are the weights leaving that node. They get
                // that node's incoming negative total in column 4.
                int argKey = pair.Key;
                double tmp2 = 0;
                for (int i = 0; i < storedValues.GetLength(0); i++)
                {
                    if (storedValues[i, 2] == argKey)
                    {
                        storedNegs.TryGetValue(argKey, out tmp2);
                        storedValues[i,4] = tmp2;
                        tmp2 = 0;
                    }
                }
            }
            foreach (KeyValuePair<int, double> pair in storedPositive)
            {
                // Rows for weights leaving this node get that node's incoming positive total in
                // column 3.
                int argKey = pair.Key;
                double tmp1 = 0;
                for (int i = 0; i < storedValues.GetLength(0); i++)
                {
                    if (storedValues[i, 2] == argKey)
                    {
                        storedPositive.TryGetValue(argKey, out tmp1);
                        storedValues[i,3] = tmp1;
                        tmp1 = 0;
                    }
                }
            }

            // Each weight row's columns 3 and 4 are then set from its own target's totals,
            // replacing any value written above whenever the total is nonzero.
            for (int i = 0; i < storedValues.GetLength(0); i++)
            {
                double tmp1 = 0, tmp2 = 0;
                int tmpX = (int)storedValues[i, 1];
                if (storedValues[i, 1] != 0 && storedValues[i,0] <= 0)
                {
                    storedNegs.TryGetValue(tmpX, out tmp2);
                    // A zero total means every non-positive weight into this target is 0, so the
                    // division is skipped.
                    if (tmp2 != 0)
                    {
                        // Dividing by the negated total keeps the sign: −1 with a total of −4
                        // becomes −0.25.
                        storedValues[i, 0] /= -tmp2;
                        storedValues[i, 4] = tmp2;
                    }
                    tmp2 = 0;
                }
                else if(storedValues[i,1] != 0)
                {
                    // The total here includes this row's own positive weight, so it is never zero.
                    storedPositive.TryGetValue(tmpX, out tmp1);
                    if (tmp1 != 0)
                    {
                        storedValues[i, 0] /= tmp1;
                        storedValues[i, 3] = tmp1;
                    }
                    tmp1 = 0;
                }
                
            }
        }

        /// <summary>
        /// Executes one [code, a, b, result] instruction against column 0 of storedValues. Multi
        /// and Addition write v op v2 to the result slot. Activation codes rewrite slot a in place
        /// and ignore b and the result slot. Linear and ActMult change nothing. startIndex is added
        /// to each position, and every caller here passes 0.
        /// </summary>
        private static void performOp(int[] operation, int startIndex, ref double[,] storedValues)
        {
            int a = operation[startIndex + 1];
            int b = operation[startIndex + 2];
            int resultStoreVar = operation[startIndex + 3];

            double v = storedValues[a, 0];
            double v2 = storedValues[b, 0];

            switch ((Operations)operation[startIndex])
            {
                case Operations.Multi:
                    storedValues[resultStoreVar, 0] = v * v2;
                    break;
                case Operations.Addition:
                    storedValues[resultStoreVar, 0] = v + v2;
                    break;
                case Operations.Linear:
                case Operations.ActMult:
                    break;
                case Operations.Sigmoid:
                    v = sigmoidActivationFunction(v);
                    storedValues[a, 0] = v;
                    break;
                case Operations.Gaussian:
                    v = gaussianActivationFunction(v);
                    storedValues[a, 0] = v;
                    break;
                case Operations.Sine:
                    v = sineActivationFunction(v);
                    storedValues[a, 0] = v;
                    break;
                case Operations.Threshhold:
                    // Uses NetworkNode.DefaultThreshold rather than a per-node threshold, unlike
                    // the node-based overload.
                    v = threshholdActivationFunction(v, NetworkNode.DefaultThreshold);
                    storedValues[a, 0] = v;
                    break;
                default:
                    throw new NotImplementedException("Operation code not defined in performOp inside network code");
            }
        }

        /// <summary>
        /// gaussian activation function used for the lookup table
        /// </summary>
        /// <param name="activesum">the summed input of the node</param>
        /// <returns></returns>
        private static double GaussianCalculate(double activesum)
        {
            // Peaks at 1 when activesum is 0; an input of 0.5 gives exp(−1.25) ≈ 0.287.
            return Math.Exp(-1.0 * activesum * activesum / 0.2);
        }

        /// <summary>
        /// sine activation function used for the lookup table
        /// </summary>
        /// <param name="activesum">the summed input of the node</param>
        /// <returns></returns>
        private static double SineCalculate(double activesum)
        {
            return Math.Sin(Math.PI * activesum);
        }

        /// <summary>
        /// sigmoid activation function used for the lookup table, slope 1.1
        /// </summary>
        /// <param name="activesum">the summed input of the node</param>
        /// <returns></returns>
        private static double SigmoidCalculate(double activesum)
        {
            // The slope is 1.1 here against 3.0 in sigmoidActivationFunction, so the lookup table
            // and the function used during activation describe different curves.
            double slope = 1.1;
            return (1.0 / (1.0 + Math.Exp(-1.0 * slope * activesum)));
        }
        
        /// <summary>
        /// threshold activation function using the node's own threshold
        /// </summary>
        /// <param name="node">the node to activate</param>
        /// <returns></returns>
        public static double threshholdActivationFunction(NetworkNode node)
        {
            // The comparison is inclusive: an InputSum equal to the node's threshold yields 1.
            if (node.InputSum >= node.Threshhold)
            {
                return 1.0;
            }
            else
            {
                return 0.0;
            }
        }

        /// <summary>
        /// The comparison is inclusive, as in the node overload: 0.5 against a threshold of 0.5
        /// gives 1.
        /// </summary>
        public static double threshholdActivationFunction(double inputSum, double threshold)
        {
            if (inputSum >= threshold)
                return 1;
            else
                return 0;
        }



        /// <summary>
        /// Logistic curve with slope 3: an input of 0 gives 0.5 and an input of 1 gives 1/(1+e^−3)
        /// ≈ 0.953. performOp, Activate, Activate3 and activateNode use it; the lookup tables use
        /// SigmoidCalculate.
        /// </summary>
        public static double sigmoidActivationFunction(double activesum)
        {
            double slope = 3.0;
            return (1.0 / (1.0 + Math.Exp(-1.0 * slope * activesum)));
        }

        /// <summary>
        /// Has period 2 in activesum: 0.5 gives 1, and 1 gives approximately 0.
        /// </summary>
        public static double sineActivationFunction(double activesum)
        {
            return Math.Sin(Math.PI * activesum);
        }

        /// <summary>
        /// Same curve as GaussianCalculate: 1 at 0, falling to about 0.007 at ±1.
        /// </summary>
        public static double gaussianActivationFunction(double activesum)
        {
            double a = activesum;
            return Math.Exp(-1.0 * a * a / 0.2);
        }

        /// <summary>
        /// Multiplies source OutputLevel times weight over every connection whose DestinationNode
        /// is currentNode, ignoring InputSum. Inputs 0.5·2 and 3·1 give 3, and a node with no
        /// incoming connections gives 1. The whole connection list is scanned on each call.
        /// </summary>
        public double multActivationFunction(NetworkNode currentNode)
        {
            double multedVal = 1;

            foreach (NetworkConnection nc in connectionList)
            {
                if (nc.DestinationNode == currentNode)
                {
                    multedVal *= nc.SourceNode.OutputLevel * nc.Weight;
                }
            }

            return multedVal;
        }



        /// <summary>
        /// return the depth of the network
        /// </summary>
        /// <returns></returns>
        public int GetMaxDepth()
        {
            int d;
            int max = 0;
            // Depth counts connections back from each output to the farthest sensor along incoming
            // paths; for S→H→O the result is 2. With no output nodes it returns 0.
            NetworkNode[] outputNodeList = GetOutputList();

            foreach (NetworkNode n in outputNodeList)
            {
                d = getDepth(n, 0);
                if (d > max)
                {
                    max = d;
                }
            }
            return max;
        }

        /// <summary>
        /// Returns d plus the longest chain of incoming connections from currentNode back to a
        /// sensor or to a node with no incoming connections. Past depth 20 it returns 10, which
        /// bounds the recursion when incoming paths loop.
        /// </summary>
        private int getDepth(NetworkNode currentNode, int d)
        {
            int tempd;

            // Starts at d, so a non-sensor with no incoming connections reports its own depth.
            int rd = d;

            if (d > 20)
            {
                return 10; //shouldn't happen
            }

            if (currentNode.Type == NetworkNodeType.Sensor)
                return d;
            else
            {
                foreach (NetworkConnection nc in connectionList)
                {
                    if (nc.DestinationNode == currentNode)
                    {

                        tempd = getDepth(nc.SourceNode, d + 1);
                        // rd keeps the largest depth found over all branches visited.
                        if (tempd > rd)
                            rd = tempd;
                    }
                }
                return rd;
            }
        }

        /// <summary>
        /// Walks depth-first from startNode along connections in the SourceNode-to-DestinationNode
        /// direction, marking nodes through DFSVisited. Every node's flag is cleared first, so
        /// earlier calls do not affect this one. It returns the stack as it stands right after
        /// endNode is popped, or an empty stack when the walk runs out of nodes.
        /// </summary>
        public Stack DFS(NetworkNode startNode, NetworkNode endNode)
        {
            NetworkNode currentNode;

            foreach (NetworkNode node in nodeList)
            {
                currentNode = node;
                currentNode.DFSVisited = false;
            }

            Stack stack = new Stack();

            startNode.DFSVisited = true;

            stack.Push(startNode);

            while (stack.Count > 0)
            {
                currentNode = (NetworkNode)stack.Pop();

                if (currentNode == endNode)
                {
                    return stack;
                }

                NetworkNode destNode = null;
                foreach (NetworkConnection conn in connectionList)
                {
                    // Takes the first unvisited successor in connectionList order, so at most one
                    // neighbour is pushed per iteration.
                    if (conn.SourceNode == currentNode && conn.DestinationNode.DFSVisited == false)
                    {
                        destNode = conn.DestinationNode;
                        break;
                    }
                }

                if (destNode == null)
                {
                    // A dead end pops a second node, if one remains, backing up one more step before trying again.
                    if (stack.Count > 0)
                        stack.Pop();
                }
                else
                {
                    // A node is marked when it is pushed, so it is pushed at most once per call.
                    destNode.DFSVisited = true;
                    stack.Push(destNode);
                }
            }
            return stack;

        }

        /// <summary>
        /// Returns whether or not this network is recurrent.  You need to run the CreateANN on 
        /// any genotype before this value is valid.
        /// </summary>
        public bool IsRecurrent
        {
            // Stays false for networks built with the parameterless constructor, because only the
            // genotype constructor sets it.
            get { return verifiedRecurrent; }
            
        }

        /// <summary>
        /// Walks forward from root with a single visited list shared across all branches. It
        /// returns true when any node is reached a second time by any path, or when an Output node
        /// has an outgoing connection.
        /// </summary>
        protected bool isRecurrentInternal(NetworkNode root, List<NetworkNode> visited)
        {

            if (visited.Contains(root))
            {
                return true;
            }

            visited.Add(root);

            foreach (NetworkNode n in getOutputNodes(root))
            {
                if (root.Type == NetworkNodeType.Output)
                {
                    return true;
                }

                if (isRecurrentInternal(n, visited))
                {
                    return true;
                }
            }
            return false;

        }

        /// <summary>
        /// Linear scan by NodeID; AddNode uses it to reject duplicates.
        /// </summary>
        private bool nodeIDExists(uint nodeID)
        {
            bool toReturn = false;
            foreach (NetworkNode n in nodeList)
            {
                if (n.NodeID == nodeID)
                {
                    toReturn = true;
                    break;
                }
            }
            return toReturn;
        }

        public int NodeCount { get { return nodeList.Count; } }

        public int ConnectionCount { get { return connectionList.Count; } }

        /// <summary>
        /// Returns the live list itself, so nodes added through it skip AddNode's checks.
        /// </summary>
        public List<NetworkNode> NodeList { get { return nodeList; } }

        public List<NetworkConnection> ConnectionList { get { return connectionList; } }

        private List<NetworkNode> nodeList;
        private List<NetworkConnection> connectionList;
        protected Genotype baseGenotype;
        /// <summary>
        /// The genotype network this instance was built from, set by the genotype constructor.
        /// </summary>
        protected GenotypeNetwork baseGenotypeNetwork;
        /// <summary>
        /// The slot table used by the compiled operations; initializeByteCodeNetwork describes its
        /// columns.
        /// </summary>
        private double[,] storedValues;
        /// <summary>
        /// Assigned only by initializeByteCodeNetwork, so it stays null for recurrent networks and
        /// for networks built with the parameterless constructor.
        /// </summary>
        private Dictionary<NetworkNode, List<int>> inputLocations;
        private Dictionary<int, NetworkNode> outputLocations;

        private const double Scale = 320.0;
        /// <summary>
        /// Static, so every network instance advances the same counter in Activate2 and Activate3;
        /// it only feeds debug text.
        /// </summary>
        private static int timeStep = 0;

        /// <summary>
        /// Throws NetworkException for a null node, for NodeID 0 and for a NodeID already present.
        /// The duplicate check is a linear scan, so adding n nodes costs O(n²).
        /// </summary>
        public void AddNode(NetworkNode node)
        {
            if (node == null)
                throw new NetworkException("node is null.");
            if (node.NodeID == 0)
                throw new NetworkException("Node does not have a node ID.");
            if (nodeIDExists(node.NodeID))
                throw new NetworkException("Node ID already exists in the network: " + node.NodeID);
            nodeList.Add(node);
        }

        private bool connectionIDExists(uint connectionID)
        {
            bool toReturn = false;
            foreach (NetworkConnection n in connectionList)
            {
                if (n.InnovationNumber == connectionID)
                {
                    toReturn = true;
                    break;
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Both endpoints must already be in nodeList, as tested by List.Contains. The innovation
        /// number is not checked, and the connection is appended at the end, so ActivateOnce
        /// processes it in insertion order.
        /// </summary>
        public void AddConnection(NetworkConnection connection)
        {
            if (connection == null)
            {
                throw new NetworkException("Connection is null.");
            }

            if (!nodeList.Contains(connection.SourceNode))
            {
                throw new NetworkException("Source node has not been added to the network..");
            }

            if (!nodeList.Contains(connection.DestinationNode))
            {
                throw new NetworkException("Destination node has not been added to the network..");
            }

            connectionList.Add(connection);    
        }

        private static Dictionary<double, double> globalSigmoidCache = new Dictionary<double, double>(1000);
        private static Dictionary<double, double> globalGaussianCache = new Dictionary<double, double>(1000);
        private static Dictionary<double, double> globalSineCache = new Dictionary<double, double>(1000);
        /// <summary>
        /// Bisects between center and boundary for the point nearest center where f is still within
        /// tolerance of f(boundary), that is, where the curve has flattened to its value at the
        /// boundary. Each of the 1000 steps moves boundary inward when the midpoint is within
        /// tolerance and moves center outward otherwise. For the slope-1.1 sigmoid with boundary
        /// 100 and tolerance 0.001, it lands near ln(999)/1.1 ≈ 6.28.
        /// </summary>
        private static double findPoint(ActFunction f, double center, double boundary, double tolerance)
        {
            double l = f(boundary);
            double a;
            for (int i = 0; i < 1000; i++)
            {
                a = (center + boundary) / 2.0;
                if (Math.Abs(f(a) - l) < tolerance)
                    boundary = a;
                else
                    center = a;
            }
            return boundary;
        }

        /// <summary>
        /// Static initializers run in textual order, so these three tables are built first. Each
        /// InitLut call sets the min, max and offset fields declared below, and those fields have
        /// no initializers of their own, so the values remain.
        /// </summary>
        private static readonly double[] _Sigmoidlut = InitLut(NodeActivationType.Sigmoid);
        private static readonly double[] _Gaussianlut = InitLut(NodeActivationType.Gaussian);
        private static readonly double[] _Sinelut = InitLut(NodeActivationType.Sine);
        private static int offsetSin;
        private static int offsetSig;
        private static int offsetGauss;
        /// <summary>
        /// This initializer runs after the three InitLut calls above, so once the class is ready
        /// Resolution holds 2047, not the last table's length.
        /// </summary>
        private static int Resolution = 2047;
        private static double minSin, maxSin;
        private static double minSig, maxSig;
        private static double minGaussian, maxGaussian;
        /// <summary>
        /// Table step: entry i holds f((i − offset) × 0.001). resolution is the reciprocal of this
        /// step and converts inputs into indices.
        /// </summary>
        private const double frequency = 0.001;
        private const double resolution = 1000.0;
        private delegate double ActFunction(double intake);

        /// <summary>
        /// Initialises the lut table. if you have to change something, do something about this
        /// </summary>
        /// <param name="nat"></param>
        /// <returns></returns>
        private static double[] InitLut(NodeActivationType nat) {
            // Finds where the curve flattens on each side with findPoint, widens that range by one
            // step, and samples f every 0.001 across it. Sigmoid example: min ≈ −6.28, max ≈ 6.28,
            // offset 6280, about 12,560 entries, and entry 6280 holds f(0) = 0.5.
            ActFunction f = null;
            double min = 0.0;
            double max = 1.0;
            switch (nat)
            {
                case NodeActivationType.Sigmoid:
                    f = SigmoidCalculate;
                    min = findPoint(f, 0, -100, frequency) - frequency;
                    max = findPoint(f, 0, 100, frequency) + frequency;
                    minSig = min;
                    maxSig = max;
                    offsetSig = -(int)(min * resolution);
                    break;
                case NodeActivationType.Gaussian:
                    f = GaussianCalculate;
                    min = findPoint(f, 0, -100, frequency) - frequency;
                    max = findPoint(f, 0, 100, frequency) + frequency;
                    minGaussian = min;
                    maxGaussian = max;
                    offsetGauss = -(int)(min * resolution);
                    break;
                case NodeActivationType.Sine:
                    f = SineCalculate;
                    min = findPoint(f, 0, -100, frequency) - frequency;
                    max = findPoint(f, 0, 100, frequency) + frequency;
                    minSin = min;
                    maxSin = max;
                    offsetSin = -(int)(min * resolution);
                    break;
                default:
                    // Any other type uses the sigmoid curve and range but leaves offsetSig as it
                    // was.
                    f = SigmoidCalculate;
                    min = findPoint(f, 0, -100, frequency) - frequency;
                    max = findPoint(f, 0, 100, frequency) + frequency;
                    minSig = min;
                    maxSig = max;
                    break;
            }
            // Computed locally with the same formula as the per-type offset field, so index offset
            // maps to input 0.
            int offset = -(int)(min * resolution);
            Resolution = (int)((max - min) * resolution);
            double[] _lut = new double[Resolution + 1];

            for (int i = 0; i < Resolution + 1; i++)
                _lut[i] = f((i - offset) * frequency);

            return _lut;
        }

        /// <summary>
        /// Create a network from the Genotype
        /// </summary>
        /// <param name="gn"></param>
        public Network(GenotypeNetwork gn)
        {
            
            // Maps each node to its incoming connections; later passed to
            // topologicallySortedConnections.
            Dictionary<NetworkNode, List<NetworkConnection>> nodesAndTargetConnections = new Dictionary<NetworkNode, List<NetworkConnection>>();

            // Maps each node to its outgoing connections; later passed to checkRecurrent.
            Dictionary<NetworkNode, List<NetworkConnection>> nodesAndSourceConnections = new Dictionary<NetworkNode, List<NetworkConnection>>();

            nodeList = new List<NetworkNode>();
            connectionList = new List<NetworkConnection>();

            baseGenotypeNetwork = gn;

            // Maps each NodeGene's hash code to its NetworkNode so connection genes can find their
            // endpoint nodes. On a hash collision the first node stays mapped.
            Hashtable netNodeHash = new Hashtable();

            

            NetworkNode tempNode;
            foreach (NodeGene node in gn.NodesList)
            {
                tempNode = new NetworkNode(node.NodeType, node.ID);
                tempNode.BaseNodeGene = node;
                tempNode.ActivationType = node.ActivationType;
                nodeList.Add(tempNode);

                if (node.NodeType == NetworkNodeType.Hidden)
                    hiddenNodeCount++;
                    
                nodesAndTargetConnections.Add(tempNode, new List<NetworkConnection>());
                nodesAndSourceConnections.Add(tempNode, new List<NetworkConnection>());

                if (netNodeHash.ContainsKey(node.GetHashCode()))
                {

                    
                }
                else
                {
                    netNodeHash.Add(node.GetHashCode(), tempNode);
                }
            }

            NetworkNode inNode, outNode;
            NetworkConnection tempConnection;
            //  build the connections
            foreach (ConnectGene gene in gn.ConnectList)
            {
                // Disabled genes produce no connection at all, so they take no part in any
                // activation path or in the cycle test.
                if (gene.IsEnabled == true)
                {
                    // A gene whose endpoint is not in gn.NodesList gets null from the Hashtable,
                    // and the dictionary lookup below then throws.
                    inNode = (NetworkNode)netNodeHash[gene.InNode.GetHashCode()];
                    outNode = (NetworkNode)netNodeHash[gene.OutNode.GetHashCode()];
                    tempConnection = new NetworkConnection(inNode, outNode, gene.Weight, gene.IsEnabled, gene.InnovID);
                    nodesAndTargetConnections[outNode].Add(tempConnection);
                    nodesAndSourceConnections[inNode].Add(tempConnection);
                    tempConnection.BaseGene = gene;
                    connectionList.Add(tempConnection);
                }
            }



           
            Dictionary<int, List<NetworkNode>> layerNodes = new Dictionary<int, List<NetworkNode>>();

            // Only an acyclic network is sorted and compiled. A recurrent one keeps its
            // connections in gene order, gets no byte code, and is flagged so ActivateOnce refuses
            // it.
            if (!checkRecurrent(layerNodes, nodesAndSourceConnections))
            {
                // The sort empties the incoming-connection lists as it goes.
                connectionList = topologicallySortedConnections(nodesAndTargetConnections);
                initializeByteCodeNetwork();
            }
            else
                verifiedRecurrent = true;
        }


        /// <summary>
        /// Assigns nodes to layers outward from the sensors, which form layer 0, using
        /// rCheckRecurrent. That method returns true if a wave of connections repeats a connection
        /// seen earlier. If it returns false, the targets of the sink connections collected at the
        /// top level form one last layer. Any connection whose target is in its source's layer or
        /// an earlier one is then reported as recurrent. The map passed in holds outgoing
        /// connections per node.
        /// </summary>
        private bool checkRecurrent(Dictionary<int, List<NetworkNode>> layerNodes, Dictionary<NetworkNode, List<NetworkConnection>> nodesAndTargets)
        {
            List<NetworkNode> sensorNodes = nodesAndTargets.Keys.Where(x => (x.Type == NetworkNodeType.Sensor)).ToList();
            //add to first layer list, do loop
            layerNodes.Add(0, new List<NetworkNode>(sensorNodes));
            // The first wave is every connection leaving a sensor.
            List<NetworkConnection> initialLayer = sensorNodes.SelectMany(x => nodesAndTargets[x]).Distinct().ToList();

            // Receives the first wave's connections into nodes with no outgoing connections;
            // deeper calls append to their caller's local list instead.
            List<NetworkConnection> innerConnections = new List<NetworkConnection>();
            List<NetworkConnection> investigatedConnections = new List<NetworkConnection>();

            bool returnVal = rCheckRecurrent(1, initialLayer, nodesAndTargets, layerNodes, innerConnections, investigatedConnections);

            if (returnVal)
                return true;
            else
            {
                // The sink targets go one layer past the highest layer found.
                int nextLayerNumber = layerNodes.Max(x => x.Key) + 1;
                layerNodes.Add(nextLayerNumber, new List<NetworkNode>());

                foreach (NetworkConnection conn in innerConnections)
                    if (!layerNodes[nextLayerNumber].Contains(conn.Target))
                    layerNodes[nextLayerNumber].Add(conn.Target);

                returnVal = false;
                foreach (KeyValuePair<int, List<NetworkNode>> layer in layerNodes)
                {
                    foreach (NetworkNode node in layer.Value)
                    {
                        List<NetworkConnection> targetCons = nodesAndTargets[node];
                        // Key <= layer.Key includes the node's own layer, so a connection between
                        // two nodes of one layer also counts as recurrent.
                        IEnumerable<KeyValuePair<int, List<NetworkNode>>> targetLayers = layerNodes.Where(x => x.Key <= layer.Key);
                        foreach (NetworkConnection conn in targetCons)
                        {
                            if (targetLayers.Any(x => x.Value.Contains(conn.Target)))
                                return true;
                        }
                    }
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Processes one wave of connections. Targets that have outgoing connections join layer
        /// currentLayer, and their outgoing connections become the next wave; connections into
        /// nodes with no outgoing connections stop here. Returns true when a connection in the next
        /// wave is already in investigatedConnections. For S→H1, H1→H2, H2→H1 the waves are H1→H2,
        /// then H2→H1, then H1→H2 again, so the result is true. Returns false once a wave reaches
        /// only sink nodes.
        /// </summary>
        private bool rCheckRecurrent(int currentLayer, List<NetworkConnection> layerConnections, Dictionary<NetworkNode, List<NetworkConnection>> nodesAndTargets, Dictionary<int, List<NetworkNode>> layerNodes, List<NetworkConnection> addConnections, List<NetworkConnection> investigatedConnections)
        {
            bool returnVal = false;

            //figure out which cons go into innernodes/don't
            List<NetworkConnection> innerConnections = (layerConnections.Where(x => (nodesAndTargets[x.Target].Count > 0))).ToList();
            List<NetworkConnection> nextOuterConnections = (layerConnections.Where(x => (nodesAndTargets[x.Target].Count == 0))).ToList();
            //for the test later  we add all of those known cons
            addConnections.AddRange(nextOuterConnections);

            //for the layers dict
            if (innerConnections.Count > 0 && !layerNodes.ContainsKey(currentLayer))
                layerNodes.Add(currentLayer, new List<NetworkNode>());

            List<NetworkNode> previousLayerNodes = layerNodes[currentLayer - 1];
            foreach (NetworkConnection con in innerConnections)
                if (!layerNodes[currentLayer].Contains(con.Target))
                    layerNodes[currentLayer].Add(con.Target);

            //recursive part starts..
            if (layerConnections.Any(x => (nodesAndTargets[x.Target].Count > 0)))
            {

                List<NetworkConnection> targetCons = new List<NetworkConnection>();
                foreach (NetworkConnection conn in innerConnections)
                    targetCons.AddRange(nodesAndTargets[conn.Target]);

                targetCons = targetCons.Distinct().ToList();
                int targetConSize = targetCons.Count;


                // Picks the connections in this wave whose target is the source of another
                // connection in the same wave.
                List<NetworkConnection> immediateRecursion = targetCons.Where(x => (targetCons.Any(y => (y.Source == x.Target)))).ToList();

                targetCons = targetCons.Where(x => (!targetCons.Any(y => (y.Source == x.Target)))).ToList();

                //put all of those edge cases that we know of into target cons, edge cases=cons that head back immediately
                if (targetCons.Count != targetConSize)
                    immediateRecursion.ForEach(x => 
                    {
                        layerNodes[currentLayer].Remove(x.Target);
                        targetCons.RemoveAll(cons => (cons.Source == x.Target));
                        targetCons.Add(x);
                    }); //nodes are removed

                //if somewhere in the recursive chain there are connections existing in both the target cons and the investigated cons then things have gone wrong
                //Because the connection joins back to a lower point in the recursive chaim

                bool recCheck = false;
                // investigatedConnections is shared by the whole recursion, so reaching a
                // connection a second time anywhere in the chain ends the search with true.
                targetCons.ForEach(x => 
                {
                    if (investigatedConnections.Contains(x))
                        recCheck = true;
                    else
                        investigatedConnections.Add(x);
                });
                if (recCheck)
                    return true;

                // If this layer ended up empty after the removals, the next wave reuses its
                // number.
                int nextLayerNumber = layerNodes[currentLayer].Count > 0 ? currentLayer + 1 : currentLayer;

                returnVal = rCheckRecurrent(nextLayerNumber, targetCons, nodesAndTargets, layerNodes, nextOuterConnections, investigatedConnections);

            }
            return returnVal;
        }

        public List<Bitmap> DrawGenotypeToBMP(Size size, int t)
        {
            List<Bitmap> bitmaps = new List<Bitmap>();
            foreach (GenotypeNetwork tmpGeno in baseGenotype.GenotypeNetworks)
            {
            }

            return bitmaps;
        }

        public Bitmap DrawNetworkToBMP(Size size, int t, GenotypeNetwork gn)
        {
            Dictionary<uint, string> temp = new Dictionary<uint, string>();
            return DrawNetworkToBMP(size, t, gn, temp);
        }

        public Bitmap DrawNetworkToBMP(Size size, int t, GenotypeNetwork gn, Dictionary<uint, string> NodeFunctionDefinitions)
        {
            return null;

        }

        /// <summary>
        /// Starts the forward search with an empty visited list.
        /// </summary>
        private bool isNodeUseful(NetworkNode node)
        {
            return isNodeUseful(node, new List<NetworkNode>());
        }

        /// <summary>
        /// True when node is a sensor or an output, or when some Output or Sensor node is reachable
        /// forward from it. visitedNodes keeps loops from recursing forever.
        /// </summary>
        private bool isNodeUseful(NetworkNode node, List<NetworkNode> visitedNodes)
        {
            if (node.Type == NetworkNodeType.Output || node.Type == NetworkNodeType.Sensor)
            {
                return true;
            }

            visitedNodes.Add(node);

            foreach (NetworkNode n in getOutputNodes(node))
            {
                if (!visitedNodes.Contains(n))
                {
                    if (isNodeUseful(n, visitedNodes))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a list of nodes that have inputs coming from the passed node.
        /// </summary>
        /// <param name="node">The node to see where it's outputs go</param>
        /// <returns></returns>

        public NetworkNode[] getOutputNodes(NetworkNode node)
        {
            List<NetworkNode> outputNodeList = new List<NetworkNode>();

            foreach (NetworkConnection n in connectionList)
            {
                // Matches by GetHashCode rather than by reference, so distinct nodes with equal
                // hash codes are treated as the same node. A destination reached through several
                // connections is listed once for each connection.
                if (n.SourceNode.GetHashCode() == node.GetHashCode())
                {
                    outputNodeList.Add(n.DestinationNode);
                }
            }

            return outputNodeList.ToArray();
        }

        /// <summary>
        /// Returns a list of nodes that have outputs going to the passed node. (input nodes)
        /// </summary>
        /// <param name="node">The node to see where it's inputs are coming from</param>
        /// <returns></returns>
        public NetworkNode[] getInputNodes(NetworkNode node)
        {
            List<NetworkNode> inputNodeList = new List<NetworkNode>();

            foreach (NetworkConnection n in connectionList)
            {
                // Uses the same hash-code match as getOutputNodes, on the destination side.
                if (n.DestinationNode.GetHashCode() == node.GetHashCode())
                {
                    inputNodeList.Add(n.SourceNode);
                }
            }

            return inputNodeList.ToArray();
        }

        /// <summary>
        /// Returns a new array, so changing the array does not change the network's list.
        /// </summary>
        public NetworkConnection[] getNetworkConnections()
        {
            return connectionList.ToArray();
        }

        /// <summary>
        /// True for an empty list; otherwise it stops at the first node that has not fired.
        /// </summary>
        public bool allOutputNodesHaveFired(List<NetworkNode> outputNodeList)
        {
            bool b = true;
            foreach (NetworkNode n in outputNodeList)
            {
                if (n.IsFired == false)
                {
                    b = false;
                    break;
                }
            }
            return (b);
        }

        /// <summary>
        /// Returns the first node with that ID, or null if there is none.
        /// </summary>
        public NetworkNode GetNodeByID(uint nodeID)
        {
            foreach (NetworkNode node in nodeList)
            {
                if (nodeID == node.NodeID)
                {
                    return node;
                }
            }
            return null;
        }

        private bool atLeastOneIncomingNodeHasFired(NetworkNode node)
        {
            bool hasFired = false;
            foreach (NetworkConnection conn in connectionList)
            {
                if (conn.DestinationNode.Equals(node))
                {
                    if (conn.SourceNode.IsFired)
                    {
                        hasFired = true;
                        break;
                    }
                }
            }
            return hasFired;
        }

        /// <summary>
        /// Weighted sum over direct incoming connections using the sources' current OutputLevel; 0
        /// when there are none.
        /// </summary>
        private double getInputSum(NetworkNode node)
        {
            double inputSum = 0;
            foreach (NetworkConnection conn in connectionList)
            {
                if (conn.DestinationNode.Equals(node))
                {
                    inputSum += conn.SourceNode.OutputLevel * conn.Weight;
                }
            }
            return (inputSum);


        }

        /// <summary>
        /// Despite its name, returns true when at least one output has never activated
        /// (ActivationCount 0), and false for an empty list. Activate2 and Activate3 keep looping
        /// while it is true.
        /// </summary>
        private bool outputsOff(List<NetworkNode> outputList)
        {
            foreach (NetworkNode output in outputList)
            {
                if (output.ActivationCount == 0)
                    return (true);
            }
            return false;
        }

        private void db(String msg)
        {
        }

        ///@note This function is deprecated. It was an experiment to stimulate neural networks the "NEAT" way.
        //Loops until all output nodes are turned off.
        //Output nodes are turned off when the input sum is zero.
        //NetworkNodes Nodes that have a connection to the
        //source can only hook up as many "active connections"
        //back to the destination once.
        public void Activate2()
        {
            //For each NetworkNode n in all nodes
            //ClearInputConnectionList
            //if n is an input node then set it to a fired status.

            List<NetworkNode> outputNodeList = new List<NetworkNode>();
            // Before stepping, rebuilds every node's IncomingConnectionList from connectionList
            // and marks sensors as fired with one activation.
            foreach (NetworkNode node in nodeList)
            {
                db("Node " + node.NodeID + " " + node.Type.ToString());
                node.IncomingConnectionList.Clear();
                if (node.Type == NetworkNodeType.Sensor)
                {
                    node.IsFired = true;
                    node.ActivationCount = 1;
                }
                if (node.Type == NetworkNodeType.Output)
                {
                    outputNodeList.Add(node);
                }
            }
            foreach (NetworkConnection conn in connectionList)
            {
                conn.DestinationNode.IncomingConnectionList.Add(conn);
            }

            int r = 0;
            // firstPass forces at least one pass. r caps the loop: the throw comes at the start of
            // the 20th pass, before it does any work, so at most 19 passes run.
            bool firstPass = false;
            while (outputsOff(outputNodeList) || !firstPass)
            {
                firstPass = true;
                db("The current time step is " + timeStep);
                foreach (NetworkNode node in nodeList)
                {
                    db("Node " + node.NodeID + " " + node.Type.ToString() + " Is Fired? " + node.IsFired + " activateCount : " + node.ActivationCount);
                }
                r++;
                if (r == 20)
                {
                    throw new NetworkException("Inputs appear to be disconnected.");
                }
                //For each node in nodeList 
                //check if a previous node is fired (inputs active)
                foreach (NetworkNode node in nodeList)
                {
                    // Sums use GetActiveOut and the fired flags set so far in this same loop, so a
                    // node later in nodeList can see a source that fired earlier in the pass.
                    // OutputLevel changes only in the next loop.
                    if (node.Type != NetworkNodeType.Sensor)
                    {
                        node.InputSum = 0.0;
                        node.IsFired = false;
                        foreach (NetworkConnection conn in node.IncomingConnectionList)
                        {
                            node.InputSum += (conn.Weight * conn.SourceNode.GetActiveOut());
                            if (conn.SourceNode.IsFired || conn.SourceNode.Type == NetworkNodeType.Sensor)
                            {

                                node.IsFired = true;
                                db("Node " + node.NodeID + " is now fired -- InputSum = " + node.InputSum);

                            }
                        }
                        db("Node " + node.NodeID + " has an input sum of " + node.InputSum);
                    }
                }
                foreach (NetworkNode node in nodeList)
                {
                    db("Node " + node.NodeID + " " + node.Type.ToString() + " Is Fired? " + node.IsFired + " activateCount : " + node.ActivationCount);
                }
                foreach (NetworkNode node in nodeList)
                {

                    if (node.Type != NetworkNodeType.Sensor)
                    {
                        if (node.IsFired)
                        {
                            // No activation function is applied here: a fired node's output is its
                            // raw InputSum.
                            node.OutputLevel = node.InputSum;
                            db("Node ID " + node.NodeID + " has an outputlevel of " + node.OutputLevel);

                            node.ActivationCount++;


                        }
                    }
                }
                foreach (NetworkNode node in nodeList)
                {
                    db("Node " + node.NodeID + " " + node.Type.ToString() + " Is Fired? " + node.IsFired + " activateCount : " + node.ActivationCount);
                }
                timeStep++;
            }
        }

        /// <summary>
        /// Calls each node's Reset; connections and compiled operations are left as they are.
        /// </summary>
        public void Reset()
        {
            foreach (NetworkNode node in nodeList)
            {
                node.Reset();
            }
        }

        ///@note This function is deprecated. It was an experiment to stimulate neural networks the.
        ///@note The issue with this method is it does not work when you have loops in your network.
        ///@note this method prints info to the STDOUT and should only be run with debugging enabled.
        //Painfully slow and verbose
        //Adds all the output nodes to a list.
        //Finds the first input node and adds it to the node stack.
        //Loop while the output nodes aren't "turned on"

        public void Activate3()
        {
            double sum = 0;
            bool firstPass;
            int r = 0;
            firstPass = false;
            List<NetworkNode> outputNodeList = new List<NetworkNode>();
            foreach (NetworkNode node in nodeList)
            {
                node.IncomingConnectionList.Clear();
                // Sensors fire at once, and only non-sensor nodes can be collected as outputs.
                if (node.Type == NetworkNodeType.Sensor)
                {
                    node.IsFired = true;
                    node.ActivationCount = 1;
                }
                else if (node.Type == NetworkNodeType.Output)
                {
                    outputNodeList.Add(node);
                }
            }
            foreach (NetworkConnection conn in connectionList)
            {
                conn.DestinationNode.IncomingConnectionList.Add(conn);
            }

            // Same pass limit as Activate2: the 20th pass throws before doing any work.
            while (outputsOff(outputNodeList) || !firstPass)
            {
                firstPass = true;

                db("  *** The current time step is " + timeStep + " *** ");
                r++;
                if (r == 20)
                {
                    throw new NetworkException("Inputs are disconnected from output.");
                }

                foreach (NetworkNode node in nodeList)
                {
                    if (node.Type != NetworkNodeType.Sensor)
                    {
                        node.InputSum = 0.0;
                        node.IsFired = false;
                        foreach (NetworkConnection conn in node.IncomingConnectionList)
                        {
                            sum = (conn.Weight * conn.SourceNode.GetActiveOut());
                            if ((conn.SourceNode.IsFired) || (conn.SourceNode.Type == NetworkNodeType.Sensor))
                            {
                                node.IsFired = true;
                            }
                            node.InputSum += sum;
                        }
                    }
                }
                foreach (NetworkNode node in nodeList)
                {
                    if (node.Type != NetworkNodeType.Sensor)
                    {
                        if (node.IsFired)
                        {
                            // Only Sigmoid and Threshhold nodes get their functions; any other
                            // activation type passes InputSum through unchanged.
                            if (node.ActivationType == NodeActivationType.Sigmoid)
                                node.OutputLevel = sigmoidActivationFunction(node.InputSum);
                            else if (node.ActivationType == NodeActivationType.Threshhold)
                                node.OutputLevel = threshholdActivationFunction(node);
                            else
                                node.OutputLevel = node.InputSum;
                            node.ActivationCount++;
                        }
                    }
                }
                foreach (NetworkNode node in nodeList)
                {
                    // Prints every node on every pass.
                    node.PrintMe();
                }
                timeStep++;
            }
        }


        /// <summary>
        /// Performact one timestep of the network
        /// </summary>
        /// <remarks>
        /// This currently cannot be activated recurrently
        /// </remarks>
        public void ActivateOnce()
        {
            // Depends on the sorted connection order the genotype constructor builds for acyclic
            // networks; recurrent networks are refused here.
            if (verifiedRecurrent)
                throw new Exception("You gone done wrong. You can't activate recurrent networks using this function");

            

            // Input sums are cleared but OutputLevel is not, so sensors keep whatever levels they
            // hold.
            for (int i = 0; i < nodeList.Count; i++) 
            {
                nodeList[i].InputSum = 0; //flush the input nodes
            }

            List<NetworkNode> remainingNodes = new List<NetworkNode>(nodeList);

            // Walks connections in sorted order, activating each source just before its first
            // outgoing connection is used; by then every connection into it has already added to
            // its InputSum. Example: S with output 1, S→H weight 2 and H→O weight 0.5, both
            // linear. S→H gives H an InputSum of 2; H is then activated to 2 and O's InputSum
            // becomes 1; O is activated to 1 in the final loop.
            for (int i = 0; i < connectionList.Count; i++)
            {
                    if (remainingNodes.Contains(connectionList[i].SourceNode))
                    {
                        activateNode(connectionList[i].SourceNode);
                        remainingNodes.Remove(connectionList[i].SourceNode);
                    }
                    connectionList[i].DestinationNode.InputSum += connectionList[i].Weight * connectionList[i].SourceNode.OutputLevel;
                }

                // Nodes never used as a source, such as outputs and nodes with no outgoing
                // connections, are activated last.
                foreach (NetworkNode node in remainingNodes)
                {
                    activateNode(node);
                }
            
        }


        /// <summary>
        /// Sets OutputLevel from InputSum according to the activation type. Sensors are left
        /// untouched, and Mult reads source outputs directly through multActivationFunction.
        /// </summary>
        private void activateNode(NetworkNode currentNode)
        {
            if (currentNode.Type == NetworkNodeType.Sensor)
                return;
            switch (currentNode.ActivationType)
            {
                case NodeActivationType.Sigmoid:
                    currentNode.OutputLevel = sigmoidActivationFunction(currentNode.InputSum);
                    break;

                case NodeActivationType.Threshhold:
                    currentNode.OutputLevel = threshholdActivationFunction(currentNode);
                    break;

                case NodeActivationType.Gaussian:
                    currentNode.OutputLevel = gaussianActivationFunction(currentNode.InputSum);
                    break;

                case NodeActivationType.Linear:
                    currentNode.OutputLevel = currentNode.InputSum;
                    break;

                case NodeActivationType.Sine:
                    currentNode.OutputLevel = sineActivationFunction(currentNode.InputSum);
                    break;

                case NodeActivationType.Mult:
                    currentNode.OutputLevel = multActivationFunction(currentNode);
                    break;
            }
        }



        /// <summary>
        /// Takes the feed forward neural network, and propogates the input sensory stimulation one step through the connections.
        /// </summary>
        public void Activate()
        {
            int curNodeInt = 0;

            int num = nodeList.Count;

            for (curNodeInt = 0; curNodeInt < num; curNodeInt++)
            {
                nodeList[curNodeInt].InputSum = 0;
            }

            num = connectionList.Count;

            // Every connection uses its source's OutputLevel from before this call, so a signal
            // crosses one connection per call: for S→H→O, O sees S's input only on the second
            // call.
            for (curNodeInt = 0; curNodeInt < num; curNodeInt++)
            {
                connectionList[curNodeInt].DestinationNode.InputSum += (connectionList[curNodeInt].Weight * connectionList[curNodeInt].SourceNode.OutputLevel);
            }

            num = nodeList.Count;
            // Sensors are skipped, so they keep their OutputLevel.
            var tempNodeList = nodeList.Where(e => e.Type != NetworkNodeType.Sensor);
            foreach (NetworkNode node in tempNodeList)
            {
                    switch (node.ActivationType)
                    {
                        case NodeActivationType.Sigmoid:
                            node.OutputLevel = sigmoidActivationFunction(node.InputSum);
                            break;

                        case NodeActivationType.Threshhold:
                            node.OutputLevel = threshholdActivationFunction(node);
                            break;

                        case NodeActivationType.Gaussian:
                            node.OutputLevel = gaussianActivationFunction(node.InputSum);
                            break;

                        case NodeActivationType.Linear:
                            node.OutputLevel = node.InputSum;
                            break;

                        case NodeActivationType.Sine:
                            node.OutputLevel = sineActivationFunction(node.InputSum);
                            break;

                        // multActivationFunction reads sources' OutputLevel live, so sources
                        // earlier in nodeList already show this call's values.
                        case NodeActivationType.Mult:
                            node.OutputLevel = multActivationFunction(node);
                            break;
                    }
            }
        }


        /// <summary>
        /// Orders connections so each one comes after every connection into its source, which lets
        /// ActivateOnce and initializeByteCodeNetwork find a node's inputs complete before it is
        /// read. The map holds incoming connections per node and is emptied in the process. It is
        /// called only after checkRecurrent has ruled out cycles.
        /// </summary>
        private List<NetworkConnection> topologicallySortedConnections(Dictionary<NetworkNode, List<NetworkConnection>> nodesAndSourceConnections)
        {
            List<NetworkNode> visitedNodes = new List<NetworkNode>();
            List<NetworkConnection> visitedConnections = new List<NetworkConnection>();

            while (nodesAndSourceConnections.Count > 0)
            {
                visitedNodes = new List<NetworkNode>();
                // Each call removes at least the key it starts from, so the loop ends once every
                // node has been handled.
                examineNodeAlternate(nodesAndSourceConnections.First().Key, nodesAndSourceConnections, visitedConnections, visitedNodes);
            }

            return visitedConnections;
        }


        /// <summary>
        /// Works depth-first, and a node already removed from the map returns at once, so no
        /// connection is appended twice. For S→H and H→O starting at O: it visits H, then S, which
        /// has no incoming connections and is removed. It then appends S→H and removes H, and
        /// finally appends H→O.
        /// </summary>
        private void examineNodeAlternate(NetworkNode netNode, Dictionary<NetworkNode, List<NetworkConnection>> nodesAndConnections, List<NetworkConnection> sortedConnections, List<NetworkNode> visitedNodes)
        {
            if (!visitedNodes.Contains(netNode))
                visitedNodes.Add(netNode);

            if (!nodesAndConnections.ContainsKey(netNode))
                return;

            List<NetworkConnection> nodeConnections = nodesAndConnections[netNode];
            // Drains all of this node's connections, resolving each source (all of its own
            // incoming connections) first.
            while (nodeConnections.Count > 0)
            {
                NetworkConnection netCon = nodeConnections[0];

                examineNodeAlternate(netCon.Source, nodesAndConnections, sortedConnections, visitedNodes);
                sortedConnections.Add(netCon);
                nodeConnections.Remove(netCon);
            }
            nodesAndConnections.Remove(netNode);
        }



        /// <summary>
        /// Resolves one pending connection of the node per call, then calls itself for the rest.
        /// The node's key is removed by the call that finds its list empty.
        /// </summary>
        private void examineNode(NetworkNode netNode, Dictionary<NetworkNode, List<NetworkConnection>> nodesAndConnections, List<NetworkConnection> sortedConnections, List<NetworkNode> visitedNodes)
        {
            if (!visitedNodes.Contains(netNode))
                visitedNodes.Add(netNode);

            if (!nodesAndConnections.ContainsKey(netNode))
                return;

            List<NetworkConnection> nodeConnections = nodesAndConnections[netNode];

            if (nodeConnections.Count != 0)
            {
                NetworkConnection netCon = nodeConnections[0];

                examineNode(netCon.Source, nodesAndConnections, sortedConnections, visitedNodes);
                sortedConnections.Add(netCon);
                nodeConnections.Remove(netCon);
                examineNode(netNode, nodesAndConnections, sortedConnections, visitedNodes);
            }
            else
            {
                nodesAndConnections.Remove(netNode);
            }
        }

        /// <summary>
        /// Handles one pending connection of netNode, after resolving that connection's source, and
        /// returns without revisiting netNode. The key is removed only by a later call that finds
        /// the list empty.
        /// </summary>
        private void examineNode(NetworkNode netNode, Dictionary<NetworkNode, List<NetworkConnection>> nodesAndConnections, List<NetworkConnection> sortedConnections)
        {
            if (!nodesAndConnections.ContainsKey(netNode))
                return;

            List<NetworkConnection> nodeConnections = nodesAndConnections[netNode];

            if (nodeConnections.Count != 0)
            {
                NetworkConnection netCon = nodeConnections[0];

                examineNode(netCon.Source, nodesAndConnections, sortedConnections);
                sortedConnections.Add(netCon);
                nodeConnections.Remove(netCon);
            }
            else
            {
                nodesAndConnections.Remove(netNode);
            }
        }

        /// <summary>
        /// Sets all the nodes to zero (except the input sensors) 
        /// </summary>
        public void Flush()
        {
            // Clears only the OutputLevel of non-sensor nodes; InputSum and activation counters
            // keep their values.
            foreach (NetworkNode node in nodeList)
            {
                if (node.Type != NetworkNodeType.Sensor)
                    node.OutputLevel = 0;
            }
        }

        /// <summary>
        /// Returns the sensors in nodeList order.
        /// </summary>
        public NetworkNode[] GetSensorList()
        {
            List<NetworkNode> sensorList = new List<NetworkNode>();

            foreach (NetworkNode node in nodeList)
            {
                if (node.Type == NetworkNodeType.Sensor)
                {
                    sensorList.Add(node);
                }
            }
            return sensorList.ToArray();
        }

        /// <summary>
        /// Returns the output nodes in nodeList order; GetMaxDepth walks back from these.
        /// </summary>
        public NetworkNode[] GetOutputList()
        {
            List<NetworkNode> outputList = new List<NetworkNode>();

            foreach (NetworkNode node in nodeList)
            {
                if (node.Type == NetworkNodeType.Output)
                {
                    outputList.Add(node);
                }
            }
            return outputList.ToArray();
        }

        /// <summary>
        /// Creates one entry per output, keyed by its gene's PitchNodePurpose; two outputs with the
        /// same purpose make Dictionary.Add throw. It reads BaseNodeGene, which only the genotype
        /// constructor sets.
        /// </summary>
        public Dictionary<PitchNodePurpose, NetworkNode> GetOutputDict()
        {
            Dictionary<PitchNodePurpose, NetworkNode> outputDict = new Dictionary<PitchNodePurpose, NetworkNode>();

            foreach (NetworkNode node in nodeList)
            {
                if (node.Type == NetworkNodeType.Output)
                {
                    outputDict.Add(node.BaseNodeGene.PitchNodePurpose, node);
                }
            }
            return outputDict;
        }
    }
}
