/*
 * Wraps Unity's JsonUtility and adds support for top-level JSON arrays, which JsonUtility cannot
 * read or write by itself. Writing builds each element's JSON text by hand and joins the pieces
 * inside brackets. Reading wraps the array in an object with an array field and parses it into
 * Wrapper.
 */
using UnityEngine;
using System;

public class JsonUtilHelper {
	public static string ConvertToJson<T>(T obj, bool prettyPrint = false) {
        return JsonUtility.ToJson(obj,prettyPrint);
    }
  
    public static T ConvertFromJson<T>(string jsonStr) {
    	return JsonUtility.FromJson<T>(jsonStr);
    }
  
    /// <summary>
    /// Null or empty input leaves obj unchanged.
    /// </summary>
    public static void OverwriteFromJson<T>(string jsonStr, T obj) {
        if(!String.IsNullOrEmpty(jsonStr)) {
            JsonUtility.FromJsonOverwrite(jsonStr, obj);
        }
    }
  
    public static string ConvertToJsonArray<T>(T[] obj) {
        string jsonArrayStr = string.Empty;
        if(obj !=null && obj.GetType().IsArray) {
            Debug.Log ("ConvertToJsonArray........");
            Boolean isValueType = false;
            if(typeof(T).IsValueType) {
                isValueType = true;
            }
            
            Debug.Log ("isValueType");
            Debug.Log (isValueType);
            
            string[] jsonArr = new string[obj.Length];
            for (int i = 0; i < obj.Length; i++) {
            	Debug.Log (obj[i]);
            	// Numbers are written as their ToString text. Bools become true or false, enums
            	// become their integer value, and other structs become an object through
            	// JsonUtility. Example: new[] { 2, 5 } gives [2,5].
            	if(isValueType) {
                    double num;
                    bool hasNonNumeric = !double.TryParse(obj[i].ToString(), out num);
                    if (hasNonNumeric){
                        string jsonStr = obj[i] is bool ? obj[i].ToString().ToLower() : obj[i] is Enum ? Convert.ToInt64(obj[i]).ToString() : JsonUtility.ToJson(obj[i]);
                        Debug.Log (jsonStr);
                        jsonArr[i] = jsonStr;
                    } else {
                        jsonArr[i] = obj[i].ToString();
                    }
            	}  else {
                    // Backslashes and quotes in strings are escaped before the quotes are added.
                    jsonArr[i] = obj[i] is string ? '"' + obj[i].ToString().Replace("\\", "\\\\").Replace("\"", "\\\"") + '"' : JsonUtility.ToJson(obj[i]);
                }
            }
            jsonArrayStr = "[" + string.Join(",",jsonArr) +"]";
        }
  
        return jsonArrayStr;
    }
  
    public static T[] ConvertFromJsonArray<T>(string jsonStr) {
        // The key must match Wrapper's field name, array, or nothing is filled in.
        string tempStr = "{ \"array\": " + jsonStr + "}";
        Wrapper<T> wp = JsonUtility.FromJson<Wrapper<T>>(tempStr);
        return wp.array;
    }
   
    [System.Serializable]
    class Wrapper<T> {
        public T[] array;
    }
}
