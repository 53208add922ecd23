/*
 * Forwards a character tap to AppController as a gain or a loss, based on Tipo. It disables its
 * own button first so one appearance scores only once.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ObjController: MonoBehaviour
{

	public enum tipoRestultado
	{
		Correcto, Incorrecto
	};

	public tipoRestultado Tipo;


	AppController app;

	// Use this for initialization
	void Start ()
	{
		app = GameObject.Find ("AppController").GetComponent<AppController> ();
	}

	public void objetoTocado ()
	{

		gameObject.transform.GetComponent<Button> ().enabled = false;

		if (Tipo == tipoRestultado.Correcto) {
			app.sumaResultado (gameObject);
		} else {
			app.restaResultado (gameObject);
		}
	}

}
