// Namespaces that the files name in a using directive only.
namespace MiscHelper { }
namespace Alritec.FTaxBase.Messages { }
namespace Alritec.Fwkp.Fplx { }
namespace Alritec.Fwkp.Fplygl { }
namespace Alritec.FWPT.Util.Des { }
