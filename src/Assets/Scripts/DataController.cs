/*
 * Loads branch and prize data for the game, from a local JSON file or a download. On first run it
 * creates an empty file and fetches PathData. A timeout counted in Update falls back to ReadData
 * if the download stalls. A valid response replaces Data and is saved. aceptarSucursal keeps only
 * the chosen branch, so later loads hide the configuration panel.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System;
using UnityEngine.UI;
using System.IO;

public class DataController : MonoBehaviour
{
	public string PathData = string.Empty;
	public string fileName = string.Empty;

	public InputField NroSucursal;
	public Text TxtSucursal;
	public GameObject Configuracion;

	public DataClass Data;

	AppController app;

	private bool startWWWTimeOut;
	private float wwwTimeOutCount;
	public float wwwTimeOut = 7;
	/// <summary>
	/// Set once the timeout fires, so a response that arrives later is ignored by getData.
	/// </summary>
	private bool wwwTimeOutOk;

	// Use this for initialization
	void Start ()
	{
		app = GameObject.Find ("AppController").GetComponent<AppController> ();

		if (!System.IO.File.Exists (Application.persistentDataPath + "/" + fileName)) {
			System.IO.File.WriteAllText (Application.persistentDataPath + "/" + fileName, string.Empty);
			StartCoroutine (getData ());
		} else {
			ReadData ();
		}

		Configuracion.transform.Find ("now").GetComponent<Text> ().text = "Fecha y Hora: " + DateTime.Now.ToString ("dd/MM/yyyy HH:mm");
	}

	void Update ()
	{
		if (startWWWTimeOut) {
			// After wwwTimeOut seconds (7 by default), this falls back to the local file.
			if (wwwTimeOutCount >= wwwTimeOut) {
				Debug.Log ("Time Out WWW");
				wwwTimeOutOk = true;
				startWWWTimeOut = false;
				ReadData ();
			} else {
				wwwTimeOutCount += Time.deltaTime;
			}
		}
	}



	IEnumerator getData ()
	{
		startWWWTimeOut = true;
		wwwTimeOutCount = 0;
		wwwTimeOutOk = false;
		WWW www = new WWW (PathData);
		Debug.Log ("GetData: " + www.url);
		while (!www.isDone) {
			yield return www;
		}
		Debug.Log ("GetData: " + www.text);
		startWWWTimeOut = false;
		if (!wwwTimeOutOk) {
			// Empty responses and known not-found page texts are treated as a failed download, and
			// the local file is read instead.
			if (www.text != string.Empty && !www.text.Contains ("The requested URL was not found on this server.") && !www.text.Contains ("404 Page Not Found")) {
				Data = JsonUtility.FromJson<DataClass> (www.text);

				SaveData ();

			} else {
				ReadData ();
			}
		}



	}

	public void SaveData ()
	{
		File.WriteAllText (Application.persistentDataPath + "/" + fileName, JsonUtility.ToJson (Data));
	}

	private void ReadData ()
	{

		string contenido = File.Exists (Application.persistentDataPath + "/" + fileName) ? File.ReadAllText (Application.persistentDataPath + "/" + fileName) : string.Empty;
		if (contenido.Length > 0) {
			Data = JsonUtility.FromJson<DataClass> (contenido);

		}

		// With no branches loaded, this starts the download again.
		if (Data.Sucursales.Length == 0) {
			StartCoroutine (getData ());
		} else {
			foreach (SucursalClass suc in Data.Sucursales) {
				// A null or zero entry means a branch was already chosen, so the configuration
				// panel is moved off screen.
				if (suc == null || suc.Nro == 0) {
					Configuracion.transform.localPosition = new Vector3 (5000, 0, 0);
				} else {
					app.NroSucursalActiva = suc.Nro;
				}
			}

		}


	}

	public void aceptarSucursal ()
	{
		bool encontrado = false;
		// int.Parse throws a FormatException on non-numeric text, so this input must hold digits.
		if (NroSucursal.text != string.Empty && int.Parse (NroSucursal.text) != 0) {
			foreach (SucursalClass c in Data.Sucursales) {
				if (c.Nro == int.Parse (NroSucursal.text)) {
					encontrado = true;
				}
			}
		}

		if (encontrado) {
			for (int i = 0; i < Data.Sucursales.Length; i++) {
				if (Data.Sucursales [i].Nro != int.Parse (NroSucursal.text)) {
					// Every other branch is nulled and then saved, which locks the device to this
					// branch on later starts.
					Data.Sucursales [i] = null;
				}
			}

		
			SaveData ();
	
			Configuracion.transform.localPosition = new Vector3 (5000, 0, 0);
			app.NroSucursalActiva = int.Parse (NroSucursal.text);
		}

	}

	public void buscarSucursal ()
	{
		TxtSucursal.text = string.Empty;
		if (NroSucursal.text != string.Empty && int.Parse (NroSucursal.text) != 0) {
			foreach (SucursalClass c in Data.Sucursales) {
				if (c.Nro == int.Parse (NroSucursal.text)) {
					TxtSucursal.text = c.Nombre;
				}
			}
		}

	}
}


[Serializable]
public class DataClass
{
	public SucursalClass[] Sucursales;

}
	
[Serializable]
public class SucursalClass
{
	public int Nro;
	public string Nombre = string.Empty;

	public DiasClass[] Dias;

}

[Serializable]
public class DiasClass
{
	/// <summary>
	/// Compared with DateTime.Now.Day, the day of the month (1–31).
	/// </summary>
	public int Dia;
	/// <summary>
	/// Entries are set to an empty string as they are awarded.
	/// </summary>
	public string[] Premios;
}
