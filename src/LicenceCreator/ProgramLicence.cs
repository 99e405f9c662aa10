using System;
namespace LicenceCreator
{
	/// <summary>
	/// Licence of one program: its name, number of seats and expiration date
	/// (DateTime.MaxValue when it never expires)
	/// </summary>
	public class ProgramLicence
	{
		public string ProgramName;
		public int Licence;
		public DateTime LicenceDate;
		public ProgramLicence(string _ProgramName,int _Licence,DateTime _LicenceDate){
			ProgramName  =_ProgramName;
			Licence      =_Licence;
			LicenceDate  =_LicenceDate;
		}
	}
}
