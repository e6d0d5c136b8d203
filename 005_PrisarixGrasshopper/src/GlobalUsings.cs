// Usings that files of the plug-in rely on without naming them (e.g. SimulateTravelFlowComponent,
// StreetMetadataComponent, TransitMetadataComponent, TravelerClassificationComponent).
global using Grasshopper.Kernel;
global using Prisarix.Core;
global using Prisarix.Core.Data;
global using Bitmap = System.Drawing.Bitmap;
global using Prisarix.UI;
global using Prisarix.Grasshopper;
global using Grasshopper.Kernel.Types;
global using Grasshopper.Kernel.Data;
global using Itinero;
global using Itinero.Profiles;
