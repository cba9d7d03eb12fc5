/*
 * Declares a plug-in whose one method receives a ModelDescriptionBuilder to add to the model.
 */
using Evvovio.CodeGeneration;
using Evvovio.PlugIns;
using Evvovio.Core;

namespace Evvovio.BusinessModel
{
    public interface IModelExtensionPlugIn : IPlugIn
    {
        void ExtendModel(ModelDescriptionBuilder builder);
    }
}
