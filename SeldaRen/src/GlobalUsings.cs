// Several files of this part were written inside an Evvovio namespace and name Evvovio namespaces
// relative to it (e.g. "using Core.Configuration;"). These aliases resolve them from SeldaRen.
global using BusinessModel = Evvovio.BusinessModel;
global using Core = Evvovio.Core;
global using Legacy = Evvovio.Legacy;
global using Metadata = Evvovio.Metadata;
global using PlugIns = Evvovio.PlugIns;
