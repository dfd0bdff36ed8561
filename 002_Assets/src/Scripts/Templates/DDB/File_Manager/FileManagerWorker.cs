/*
 * Runs file transactions from a static queue, keeping at most two active at once. Each frame it
 * starts at most one queued transaction and advances every active one. For each transaction that
 * is done, it runs the callback, disposes the transaction unless suppressAutoDispose is set, and
 * removes it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class FileManagerWorker : MonoBehaviour{
	const int max=2;
	static Queue<FileManagerTransaction> transactions_queue=new Queue<FileManagerTransaction>();
	static List<FileManagerTransaction> transactions=new List<FileManagerTransaction>();
	
	/// <summary>
	/// The collections are static and shared, so a new worker discards any transactions left over
	/// from before.
	/// </summary>
	void Awake(){
		transactions_queue.Clear();
		transactions.Clear();
	}
	public static int TransactionsCount {
		get {
			return transactions.Count;
		}
	}
	
	public static void Enqueue(FileManagerTransaction transaction){
		transactions_queue.Enqueue(transaction);	
	}
	
	Queue<FileManagerTransaction> toRemoves=new Queue<FileManagerTransaction>();
	void Update(){
		//check free slot
		if(transactions.Count < max && transactions_queue.Count>0){
			var transaction=transactions_queue.Dequeue();
			transaction.StartLocationRequestWWW();
			transactions.Add(transaction);
		}
		//check status
		for(int i=0;i<transactions.Count;i++){
			var transaction=transactions[i];
			if(!transaction.IsDone){
				transaction.Update();
			}
			if(transaction.IsDone){
				if(transaction.callback!=null){
					// Exceptions from a callback are swallowed so that one failing callback cannot
					// stop the rest from being processed.
					try{
						transaction.callback(transaction);
					}catch(Exception){}
				}
				if(!transaction.suppressAutoDispose && !transaction.IsDisposed){
					transaction.Dispose();
				}
				// Removal waits until after the loop, because removing by index during the loop
				// would skip the next transaction.
				toRemoves.Enqueue(transaction);
			}
		}
		
		while(toRemoves.Count>0){
			var removeItem=toRemoves.Dequeue();
			transactions.Remove(removeItem);
		}
	}
}
