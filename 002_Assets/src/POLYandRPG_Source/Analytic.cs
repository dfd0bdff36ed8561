/*
 * Static entry points for session, user ID, events, timed events, errors and feedback; every body
 * is empty, so each call returns at once.
 */
using UnityEngine;

public static class Analytic
{
	public static void StartSession() {}
	public static void SetUserID(string userID){}
	public static void LogEvent(string name){}
	public static void LogTimedEvent(string name){}
	public static void EndTimedEvent(string name){}
	public static void LogError(string errorID, string message){}
	public static void LogException(string exceptionID, string message){}
	public static void OpenFeedbackView(){}
}
