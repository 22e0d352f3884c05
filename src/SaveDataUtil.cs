/*
 * Saves objects or raw JSON text to .json files under Application.persistentDataPath and reads
 * them back. Saving serializes through JsonUtilHelper with pretty printing and overwrites any
 * existing file. Loading reads the non-empty lines, strips tabs and outer whitespace from each,
 * joins them with nothing between, and parses the result. Only the exceptions caught here are
 * logged, and all others propagate.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

public class SaveDataUtil {
	/// <summary>
	/// This is joined to fileName with no separator, so fileName must begin with one for the file
	/// to land inside the folder.
	/// </summary>
	private static string SAVE_PATH = Application.persistentDataPath; 
	private const string SAVE_FILE_EXT = ".json";
	
    public static void SaveToFile<T>(T obj, string fileName, bool appendTimestamp){
    	string json = JsonUtilHelper.ConvertToJson<T>(obj, true);
    	SaveDataUtil.SaveToFile(json, fileName, appendTimestamp);
    }
    
    public static void SaveToFile(string jsonStr, string fileName, bool appendTimestamp){
    	Debug.LogError ("SaveDataUtil SaveToFile");
    	string FILE_PATH = SAVE_PATH + fileName;
  
        try {
            if(appendTimestamp) {
                // The stamp goes before the extension, giving the name, then 14 digits, then
                // .json. A second save within the same second overwrites the first.
                FILE_PATH += DateTime.Now.ToString("yyyyMMddHHmmss");
            }
            FILE_PATH += SAVE_FILE_EXT;
            
            using (var fs = new FileStream(FILE_PATH, FileMode.Create)){ 
                using (var sr = new StreamWriter(fs)) {
                    sr.Write(jsonStr);
                }
            }
        } catch (DirectoryNotFoundException e){
            Debug.LogError("<color='red'>DirectoryNotFoundException : " + e.Message + "</color>");
            Debug.LogError("<color='red'>The directory " + FILE_PATH + " cannot be found!</color>");
        } catch (IOException e) {
            Debug.LogError("<color='red'>IOException : " + e.Message + "</color>");
            Debug.LogError("<color='red'>Error encountered when generating the file " + FILE_PATH + "</color>");
        }
    }
    
    public static T LoadFileAsObject<T>(string fileName){
    	string jsonStr = SaveDataUtil.LoadFileAsString(fileName);
    	return JsonUtilHelper.ConvertFromJson<T>(jsonStr);
    }
    
    public static string LoadFileAsString(string fileName){
    	List<string> linesList = SaveDataUtil.LoadFileAsList(fileName);
    	List<string> trimmedLinesList = new List<string>();
    	for(int i=0; linesList != null && i< linesList.Count; i ++ ) {
    		string item = linesList[i];
    		item = item.Replace("\t", string.Empty);
    		trimmedLinesList.Add(item.Trim());
    	}
    	
    	if(linesList!=null) {
    		return string.Join(string.Empty, trimmedLinesList.ToArray());
        }
    	else {
    		return string.Empty;
    	}
    }
    
    public static List<string> LoadFileAsList(string fileName) {
    	string FILE_PATH = SAVE_PATH + fileName;
    	string lineStr;
        try {
            List<string> linesList = new List<string>();
            FILE_PATH += SAVE_FILE_EXT;
            using (var fs = new FileStream(FILE_PATH, FileMode.Open,FileAccess.Read)){ 
                using (var sr = new StreamReader(fs)) {
                    do {
                    	lineStr = sr.ReadLine();
                    	if(lineStr!=null && !lineStr.Equals(string.Empty)) {
                    		linesList.Add(lineStr);
                    	}
                    } while(lineStr!=null);
                }
            }
            return linesList;
        }
        catch (FileNotFoundException fnfE){	
        	Debug.LogError ("<color='red'>FileNotFoundException : " + fnfE.Message + "</color>");
            Debug.LogError("<color='red'>The file " + FILE_PATH + " cannot be found!</color>");
            // Null tells LoadFileAsString that the file is missing, and it turns that into an
            // empty string. A missing directory is not caught here.
            return null;
        }
    }
}
