/*
 * Wraps a Tekla Model so callers can check the connection and test whether an object id resolves
 * in the open model.
 */
using Tekla.Structures.Model;

namespace Velnoto
{
    public class ModelT
    {
        public Model cModel;

        public ModelT(Model model)
        {
            this.cModel = model;
        }

        public bool CheckConnectionStatus()
        {
            return this.cModel.GetConnectionStatus();
        }

        /// <summary>
        /// Returns true only when the model is connected and the id selects an object; any
        /// exception from the lookup is swallowed and reported as false.
        /// </summary>
        public bool ObjectExists(int id)
        {
            if (this.cModel.GetConnectionStatus())
            {
                try
                {
                    if (this.cModel.SelectModelObject(new Tekla.Structures.Identifier(id)) != null)
                    {
                        return true;
                    }
                }
                catch {
                    
                }
            }
            return false;
        }
        
    }
}
