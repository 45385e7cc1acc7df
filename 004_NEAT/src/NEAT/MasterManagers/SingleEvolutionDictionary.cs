/*
 * Dictionary of single evolution managers that writes each manager's new key onto it when it is
 * added.
 */
using PrinoZa.Base;

namespace NEAT.MasterManagers
{
    public class SingleEvolutionDictionary : KeyIncrementDictionary<SingleEvolutionManager>
    {
        public override int Add(SingleEvolutionManager sem)
        {
            int key = base.Add(sem);

            sem.UniqueKey = key;

            return key;
        }
    }
}
