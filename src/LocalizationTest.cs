/*
 * Smoke-tests the localization tables: for each language code it loads that language's strings CSV
 * and, for every row, creates a GameObject named after the row id whose TextMeshPro text tweens in
 * the localized string over half a second.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class LocalizationTest : MonoBehaviour {
	string[] languages = {
		"en",
		"fr",
		"it",
		"de",
		"es",
		"zh-Hans",
		"zh-Hant",
		"jp",
		"th"
	};

	void Start() {
		foreach ( string l in languages ) {
			List<Dictionary<string, object>> strings = CSVReader.Read( string.Format( "Data/CSV/strings.{0}", l ) );
			int stringsTotal = strings.Count;
			Dictionary<string, string> stringsByKey = new Dictionary<string, string>();
			for ( int i = 0; i < stringsTotal; i++ ) {
				try {
					Dictionary<string, object> stringData = strings[i];
					string id = ( string ) stringData["id"];
					// The localized text sits in a column named by the same code as the file
					// suffix; a row lacking it throws and is handled below.
					string localized = ( string ) stringData[l];

					GameObject go = new GameObject( id );
					go.AddComponent<TMPro.TextMeshPro>().DOText(localized, 0.5f);
				}
				catch ( Exception e ) {
					Debug.LogErrorFormat( "id: {0}, msg: {1}", strings[i]["id"], e.ToString() );
				}
			}
			Debug.LogFormat( "Done testing.", l );
		}
	}
}
