/*
 * Holds the runtime state of one node in a phenotype network: a fixed type and ID, its incoming
 * connections, and public activation fields (input sum, output level, fired flag, activation
 * count) that outside code updates. Reset clears that state and the connection list so the node
 * can be reused. GetActiveOut hides the output until at least one activation has been counted. The
 * other methods only format the state for debugging.
 */
using System;
using System.Collections.Generic;
using Genetics = NEAT.Genetics;
using NEAT.Enums;
using System.Diagnostics;


namespace NEAT.Networks
{
  public class NetworkNode
  {


    public Genetics.NodeGene BaseNodeGene;

    private NetworkNodeType type;

    public NetworkNodeType Type
    {
      get { return type; }
    }
    private uint nodeID;

    public uint NodeID
    {
      get { return nodeID; }
    }
    public List<NetworkConnection> IncomingConnectionList;

    public NodeActivationType ActivationType;



    public override string ToString()
    {
      return this.nodeID.ToString() + "=" + this.ActivationType + "(" + this.type + ")";
    }

    public bool DFSVisited = false;

    public bool IsFired = false;   //If the node has fired, can get it once per start activation.

    public double InputSum = 0;

    public double OutputLevel = 0;

    public int ActivationCount = 0; //How many activations have occurred since network start or reset

    public double Threshhold = 0;


    /// <summary>
    /// This value is static and shared by every node, and the constructor does not copy it into
    /// Threshhold, which starts at 0.
    /// </summary>
    public static double DefaultThreshold = 0.0;

    public NetworkNode(NetworkNodeType nodeType, uint netNodeID)
    {

      IsFired = false;
      OutputLevel = 0;
      InputSum = 0;
      type = nodeType;
      nodeID = netNodeID;
      // Every new node starts with Sigmoid activation, and callers must set ActivationType
      // afterwards to use another function.
      ActivationType = NodeActivationType.Sigmoid;
      IncomingConnectionList = new List<NetworkConnection>();
    }



    //Used for generating a new phenotype network after an epoch
    public void Reset()
    {
      ActivationCount = 0;
      IsFired = false;
      OutputLevel = 0;
      InputSum = 0;
      // Reset assigns a new list instead of clearing the old one, so any other reference to the
      // old list keeps its connections.
      IncomingConnectionList = new List<NetworkConnection>();
    }

    //Get the activation level
    public double GetActiveOut()
    {
      // This returns 0 until at least one activation has been counted, so a leftover OutputLevel
      // of 0.7 with ActivationCount 0 reads as 0.
      if (ActivationCount > 0)
      {
        return OutputLevel;
      }
      else
      {
        return 0;
      }
    }

    public void PrintMe()
    {
      string outputTxt = "";
      outputTxt += " node " + this.nodeID;
      outputTxt += " type " + this.type;
      outputTxt += " isfired " + this.IsFired;
      outputTxt += " InputSum " + this.InputSum;
      outputTxt += " OutputLevel " + this.OutputLevel;
      outputTxt += " ActivationCount " + this.ActivationCount;
      outputTxt += " ActivationType " + this.ActivationType;
      // Debug.WriteLine produces output only in builds where DEBUG is defined.
      Debug.WriteLine(outputTxt);
    }
    /// <summary>
    /// For more debugging info
    /// </summary>
    public string ToStringComplete()
    {
      string output =
      String.Format("\t\t\tNode ID = {0}, Node Type = {1}, Activation Function = {2}, Input Sum = {3}, Output Level = {4}",
          this.nodeID, this.type, this.ActivationType, this.InputSum, this.OutputLevel);
      return output;
    }


  }
}
