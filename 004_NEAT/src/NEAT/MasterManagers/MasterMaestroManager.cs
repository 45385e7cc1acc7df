/*
 * Declares an internal manager class whose only member is an empty constructor.
 */
using PrinoZa;


namespace NEAT.MasterManagers
{
    class MasterMaestroManager
    {

        #region Constructors


        public MasterMaestroManager()
        {
        }
        #endregion Constructors
    }
}
