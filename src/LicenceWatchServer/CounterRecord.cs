/*
 * Tracks, per program, which computers currently hold one of its licence seats and, per computer,
 * which programs it holds and when it was last heard from. WatchData builds one CounterRecord per
 * licensed program, keyed by program name. CheckUpdate grants a seat by adding the computer to
 * that record's listOfComputers and adding the program to the computer's CompRecord, which lives
 * in a second table keyed by computer name. RemoveProgram, CheckRemoveComputerFromData and
 * CheckTimeIntervalAllComputers undo those entries, and each change sets a flag that IsDataChanged
 * reports once. Nothing here locks; LicenceWatch locks the WatchData instance around every call.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using LicenceCreator;
using LicenceUtils;
namespace LicenceWatchServer
{
	/// <summary>
	/// Seat count and expiry for one program; listOfComputers maps each computer holding a seat to
	/// the time it was granted, so its Count is the number of seats in use.
	/// </summary>
	public class CounterRecord
	{
		public int LicenceCount;
		public Hashtable listOfComputers;
		public DateTime LicenceDate;
		public CounterRecord(int _LicenceCount,DateTime _LicenceDate){
			LicenceCount      =_LicenceCount;
			listOfComputers   = new Hashtable();
			LicenceDate       =_LicenceDate;
		}
		
	}

	/// <summary>
	/// Per computer: the last time it was heard from, and the names of the programs it holds seats
	/// for, which the timeout sweeps walk to release those seats.
	/// </summary>
	public class CompRecord{
		public DateTime lastTime;
		public ArrayList listOfPrograms;
		public CompRecord(DateTime dateTime){
			lastTime=dateTime;
			listOfPrograms = new ArrayList();
		}
	
	}
	
	
	
	public class WatchData
	{
		Hashtable licensCounterTable;
		Hashtable computerCounterTable;
		private bool isDataChanged;
		public Hashtable LicensCounterTable{ 
			get {return licensCounterTable; } 
		}
		
		public Hashtable ComputerCounterTable{ 
			get {return computerCounterTable; } 
		}
		
		/// <summary>
		/// Reading resets the flag, so each batch of changes reads true exactly once; two reads in
		/// a row give true, then false.
		/// </summary>
		public bool IsDataChanged{
			get{
				if(isDataChanged){
					isDataChanged=false;
					return true;
				}
				else return false;
			}
		}
		
		/// <summary>
		/// One CounterRecord per ProgramLicence, keyed by ProgramName; a repeated name overwrites
		/// the earlier entry because the indexer assigns rather than adds.
		/// </summary>
		public WatchData(ArrayList licenceList)
		{
			
			licensCounterTable    = new Hashtable();
			computerCounterTable  = new Hashtable();
			
			foreach(ProgramLicence pl in licenceList){
				licensCounterTable[pl.ProgramName]= new CounterRecord(pl.Licence,pl.LicenceDate);
			}
			
		}
		/// <summary>
		/// Returns true when the computer may run the program, claiming a seat if it has none yet.
		/// CountDays is the number of days left, or int.MaxValue when the program is unknown or has
		/// no end date.
		/// </summary>
		public bool CheckUpdate(string ComputerName,string Program,out int  CountDays){
			CountDays = int.MaxValue;
			
			CounterRecord  counter = (CounterRecord)licensCounterTable[Program];
			if(counter==null)return false;
			
			if(counter.LicenceDate < DateTime.MaxValue){
				// Whole calendar days: expiry on the 10th checked on the 7th gives 3, on the 10th
				// itself 0 still passes, and on the 11th -1 fails.
				TimeSpan ts = counter.LicenceDate.Date - DateTime.Now.Date;
				CountDays = (int)ts.TotalDays;
				
				if (CountDays <0) return false;
			}
			
			
			// A computer already counted keeps its seat without taking another; only its last-seen
			// time is refreshed.
			if(counter.listOfComputers.ContainsKey(ComputerName)){
				
				//already in
				//update time of computer reaction
				CompRecord compRecord = (CompRecord)computerCounterTable[ComputerName];
				compRecord.lastTime  = DateTime.Now;
				
				return true;
			}	
			else
			{
				
				// With LicenceCount 5 and five computers listed, a sixth computer is refused.
				if(counter.LicenceCount>counter.listOfComputers.Count)
				{
					// not in and licence count still positive
					// update comuter liceml->1
					counter.listOfComputers.Add(ComputerName,DateTime.Now); 
					
					
					isDataChanged =true;
					
					// add new record at computerCounterTable
					CompRecord compRecord; 
					
					// One computer can hold seats for several programs, so its CompRecord may
					// already exist from an earlier program.
					if(!computerCounterTable.ContainsKey(ComputerName)){
						
						compRecord = new CompRecord(DateTime.Now);
					
						//add new computer
						computerCounterTable.Add(ComputerName,compRecord);
						
					}
					else{
						compRecord  = (CompRecord)computerCounterTable[ComputerName];
						compRecord.lastTime =DateTime.Now;
					}
					
					compRecord.listOfPrograms.Add(Program);
					return true;
				}
				
				return false;
			}
		}

		/// <summary>
		/// Releases the computer's seat for the program and flags a change even if it held none;
		/// unknown program names are ignored.
		/// </summary>
		public void  RemoveProgram(string ComputerName,string Program){
			
			CounterRecord  counter = licensCounterTable[Program] as CounterRecord;
			
			if(counter==null)return;
			
			counter.listOfComputers.Remove(ComputerName);
			isDataChanged=true;
			
			CompRecord compRecord = (CompRecord)computerCounterTable[ComputerName];
			if(compRecord == null )return;
			
			compRecord.listOfPrograms.Remove(Program);
		}

		
		/// <summary>
		/// Releases all seats of a computer that has been silent longer than secondsInterval and
		/// drops its record; an interval of 0 lets any elapsed time qualify.
		/// </summary>
		public void CheckRemoveComputerFromData(string ComputerName,int secondsInterval){
			CompRecord compRecord = computerCounterTable[ComputerName]  as CompRecord;
			if(compRecord == null )return;
			
			if((DateTime.Now - compRecord.lastTime).TotalSeconds >secondsInterval){
				CounterRecord pr;
				// remove all programs
				foreach(string prog in compRecord.listOfPrograms ){
					pr = (CounterRecord)licensCounterTable[prog];
					pr.listOfComputers.Remove(ComputerName);
				}
				computerCounterTable.Remove(ComputerName);
				isDataChanged=true;
			}
				
		}
		
		/// <summary>
		/// Keys are collected and removed after the loop because a Hashtable cannot be changed
		/// while it is being enumerated.
		/// </summary>
		public void CheckTimeIntervalAllComputers(int secondsInterval){
			ArrayList removeList = new ArrayList(computerCounterTable.Count);
			
			foreach(DictionaryEntry de in computerCounterTable){
				CompRecord compRecord = (CompRecord)de.Value;
				TimeSpan interval = DateTime.Now - compRecord.lastTime;
				
				if(interval.TotalSeconds >secondsInterval){
					CounterRecord pr;
					// remove all programs
					foreach(string prog in compRecord.listOfPrograms ){
						pr = (CounterRecord)licensCounterTable[prog];
						pr.listOfComputers.Remove(de.Key);
					}
					removeList.Add(de.Key);
					isDataChanged=true;
				}
			}
			// remove all computer claims earlier
			foreach(object key in removeList){
				computerCounterTable.Remove(key);
			}
		}
		
		
		/// <summary>
		/// Refreshes the last-seen time without claiming seats; computers not yet in the table are
		/// ignored.
		/// </summary>
		public void UpdateLastTimeCallComputer(string ComputerName){
			CompRecord compRecord = computerCounterTable[ComputerName]  as CompRecord;
			if(compRecord !=null)
				compRecord.lastTime=DateTime.Now;
		
		}
		
	
	}
}
