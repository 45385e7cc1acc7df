/*
 * Event arguments for a change to the evolution key tree, carrying the tree, the evolution key
 * that changed and whether a split was added.
 */
using System;
using System.Collections.Generic;

using NEAT.Utilities;

namespace NEAT.MasterManagers
{
    public class EvolutionSplitArgs : EventArgs
        {
            EvolutionKeyTree evoSplitTree;
            List<int> curEvos;
            int modifiedEvo;
            bool addEvo;

            /// <summary>
            /// AddedSplit returns the addedEvo flag passed to the constructor.
            /// </summary>
            public bool AddedSplit { get { return addEvo; } }
            public EvolutionKeyTree EvolutionSplitTree { get { return evoSplitTree; } }
            public int ModifiedKey { get { return modifiedEvo; } }


            public EvolutionSplitArgs(EvolutionKeyTree evoSplitTree, int modifiedEvo, bool addedEvo)
            {
                this.evoSplitTree = evoSplitTree;
                this.modifiedEvo = modifiedEvo;
                this.addEvo = addedEvo;
            }
        }
}
