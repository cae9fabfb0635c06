namespace Alritec.FTaxBase {}
