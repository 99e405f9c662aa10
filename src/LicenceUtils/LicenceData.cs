/*
 * Loads the per-program seat licences from a text file beside the executable, and separately
 * checks the server's own licence, which is an RSA signature over this computer's name. LoadData
 * fills ProgrammLicenceList, and callers read that list after a true result; CheckCodeProtection
 * uses none of that state.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using LicenceCreator;
namespace LicenceUtils
{
	/// <summary>
	/// Licences of the watched programs and the licence of the server itself
	/// </summary>
	public class LicenceData
	{
		// lines "Program;Seats;yyyy-MM-dd", an empty date means no expiration
		public const string DataFileName    = "Licences.txt";
		// signature of this computer's name by the licence issuer
		public const string LicenceFileName = "LicenceWatchServer.lic";
		/// <summary>
		/// This is a public key only, so it can check signatures but cannot create them.
		/// </summary>
		const string IssuerPublicKey = "<RSAKeyValue><Modulus>2BAONbUn7m3xoINEJnjxqkzajEv9mF2/rqx4B9XSmez8WsN9rlvHNZ7nc1QOqBn01zwxIkLbZgEAoKmnQkk4cX/hPIXSjmDoo7OORe3dnnv9njesOJCQJXCgdwqV7/SvGk5QNln5DhP4lYfwbZTklJM4CVQwvoYhnS7bcPLEfg8wj6rsIfK3QrXSMFCrZ1fwBwWbiiA4zJJk4JTewO5NNdt7vIHWOwEBEpH3fmjyI0iqaLuuqejjs4kv0iLwx0jS1UazieZtZ8UeOif/WImWHWnVKVGJbCddyceOO7JO6QguDrcPQXmFfiLtHGvMwYa6Nr9MhfYwAmvqslEYpFZSPQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

		public ArrayList ProgrammLicenceList = new ArrayList();

		static string PathBesideProgram(string fileName){
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory,fileName);
		}

		public bool LoadData(){
			string path = PathBesideProgram(DataFileName);
			if(!File.Exists(path)){
				MessageBox.Show("Licence data file not found: "+path);
				return false;
			}
			// The list is cleared only after the file is found, so a missing file leaves the
			// earlier list in place; a bad line returns false with the lines before it already
			// added.
			ProgrammLicenceList.Clear();
			foreach(string line in File.ReadAllLines(path)){
				if(line.Trim().Length==0)continue;
				string[] parts = line.Split(';');
				int licence;
				// The date stays MaxValue when its field is blank, so "Viewer;2;" gives 2 seats
				// with no expiry.
				DateTime licenceDate = DateTime.MaxValue;
				// Rejects a wrong field count, a blank name, a seat count that is not an integer
				// or is negative (as in "Editor;three;..."), or a date not in yyyy-MM-dd form.
				if(parts.Length!=3 || parts[0].Trim().Length==0 || !int.TryParse(parts[1],out licence) || licence<0
					|| (parts[2].Trim().Length>0 && !DateTime.TryParseExact(parts[2].Trim(),"yyyy-MM-dd",CultureInfo.InvariantCulture,DateTimeStyles.None,out licenceDate))){
					MessageBox.Show("Bad line in licence data file "+path+": "+line);
					return false;
				}
				ProgrammLicenceList.Add(new ProgramLicence(parts[0].Trim(),licence,licenceDate));
			}
			return true;
		}

		/// <summary>
		/// true when the licence file holds the issuer's signature of this computer's name
		/// </summary>
		public bool CheckCodeProtection(){
			try{
				byte[] signature = Convert.FromBase64String(File.ReadAllText(PathBesideProgram(LicenceFileName)).Trim());
				using(RSACryptoServiceProvider rsa = new RSACryptoServiceProvider()){
					rsa.FromXmlString(IssuerPublicKey);
					// The name is upper-cased before UTF-8 encoding, so its case never changes the
					// result; the signature must be over the SHA-256 hash of those bytes.
					return rsa.VerifyData(Encoding.UTF8.GetBytes(Environment.MachineName.ToUpperInvariant()),new SHA256Managed(),signature);
				}
			}
			catch(Exception){
				// A missing file, bad Base64 or an unloadable key all end here as false.
				return false;
			}
		}
	}
}
