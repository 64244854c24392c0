/*
 * Stores server call results as function, parameter and result records in a JSON file and looks
 * them up again. Get and Add load the list on first use, and Add rewrites the whole file through
 * Save. In offline state with a static mock file, records come from a bundled text asset instead.
 */
using System.Collections.Generic;
using System;

using LitJson;
using UnityEngine;

public class ServerRecorder {	
	public class Record{
		public string function;
		public string param;
		public string result;
	}
	
	public static List<Record> records;
	public static string FILE = "serverrecords.txt";	
	
	public static void Add(string function, string param, string result)
	{
		// Duplicates are skipped unless the config entry equals "false". Get falls back to any
		// record with the same function, so one stored result blocks further records for that
		// function.
		bool canRecordSame = SystemConfig.instance.global["canRecordSameFunction"] == "false";
		
		if(!canRecordSame)
		{
			string r = Get(function, param);
			
			if(r != string.Empty)
			{
				return;
			}
		}
		
		Record r1 = new Record();		
		r1.function = function;
		r1.param = param;
		r1.result = result;
		
		if(records == null)
			Load();
		
		records.Add(r1);
		
		Save();
	}
	
	public static string Get(string function, string param)
	{
		if(records == null)
			Load();
		
		foreach(Record r in records)
		{
			if(r.function == function && r.param == param)
			{
				return r.result;
			}
		}
		
		foreach(Record r in records)
		{
			if(r.function == function)
			{
				return r.result;
			}
		}		
		
		return String.Empty;
	}
	
	public static void Load()
	{
		bool isOfflineState = SystemConfig.instance.global["isOfflineState"] == "true";
		bool isMockServerFileStatic = SystemConfig.instance.global["isMockServerFileStatic"] == "true";
		
		if(isOfflineState && isMockServerFileStatic)
		{
			string fileName = "StaticData/FakeData/" + FILE;
			string text = AssetManager.GetInstance().LoadTXT(fileName);
			
			records =  JsonMapper.ToObject<List<Record>> (text);
			
			return;
		}
		
		if(LocalFileHandler.instance.FileExsist(FILE))
		{
			string text = LocalFileHandler.instance.Load(FILE);
			records =  JsonMapper.ToObject<List<Record>> (text);
		}
		else
		{
			records = new List<Record>();
		}
	}
	
	public static void Save()
	{
		string text = JsonMapper.ToJson (records);
		
		LocalFileHandler.instance.Save(text, FILE);
	}
}
