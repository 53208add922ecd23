/*
 * Runs a timed tap game and then draws a prize for the active branch. MenuController starts a
 * round by calling EstablecerNivel and then IniciarJuego. Update counts the clock down and shows
 * one character at a time. Each touch reaches sumaResultado or restaResultado through
 * ObjController. When the clock runs out, TerminarJuego draws a prize with selectPremio. That
 * method checks today's prize list in DataController's data, consumes the prize it awards and
 * saves the data.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using UnityEngine.UI;
using System.Runtime.Serialization.Formatters.Binary;


public class AppController : MonoBehaviour
{
	public float JuegoTiempo;
	public GameObject RespuestaSI;
	public GameObject RespuestaNO;
	public Text txtResultado;
	public Text txtResultadoFinal;
	public Text txtTiempo;
	public InputField inpCodigoVendedor;

	public float[] JuegoVelocidad;

	public GameObject[] Premios;
	public GameObject[] Personajes;

	public int NroSucursalActiva;

	/// <summary>
	/// Update only does work while this is true, so TerminarJuego and DetenerJuego stop the game by
	/// clearing it.
	/// </summary>
	private bool JuegoIniciado;

	private float tiempoContador;
	/// <summary>
	/// Must be 1 or more while a game runs, because Update reads JuegoVelocidad[JuegoNivel - 1].
	/// For example, level 2 shows a new character every JuegoVelocidad[1] seconds.
	/// </summary>
	private int JuegoNivel;
	/// <summary>
	/// Steps in units of 20. Only DetenerJuego resets it, so IniciarJuego alone keeps the previous
	/// score.
	/// </summary>
	private int Resultado;
	private float contadorPersonaje;
	private int indicePersonajeAnterior;

	public int LimitePersonajesNivel1 = 9;

	MenuController menu;
	DataController data;

	private int intentosGolosinas;
	/// <summary>
	/// Only ever read and decremented here: while above 0, each draw is forced to no prize.
	/// </summary>
	private int premioEntregado;

	// Use this for initialization
	void Start ()
	{

		menu = GameObject.Find ("MenuController").GetComponent<MenuController> ();
		data = GameObject.Find ("DataController").GetComponent<DataController> ();
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (JuegoIniciado) {
			if (tiempoContador > 0) {
				tiempoContador -= Time.deltaTime;
				// Once the countdown reaches 0 or below, the else branch ends the game. Clearing
				// JuegoIniciado there keeps TerminarJuego from running again on later frames.
				txtTiempo.text = tiempoContador.ToString ("F0");
				if (contadorPersonaje >= JuegoVelocidad [JuegoNivel - 1]) {
					contadorPersonaje = 0;
					showPersonaje ();
				}
				contadorPersonaje += Time.deltaTime;
			} else {
				TerminarJuego ();
			}

		}
	
	}

	public void IniciarJuego ()
	{
		JuegoIniciado = true;
		tiempoContador = JuegoTiempo;
		txtResultado.text = string.Empty;
		txtResultadoFinal.text = string.Empty;
		inpCodigoVendedor.text = string.Empty;
		inpCodigoVendedor.gameObject.SetActive (false);

		// Feedback markers are hidden by unparenting them and moving them to x=5000, outside the
		// view.
		RespuestaSI.transform.parent = null;
		RespuestaSI.transform.localPosition = new Vector3 (5000, 0, 0);
		RespuestaNO.transform.parent = null;
		RespuestaNO.transform.localPosition = new Vector3 (5000, 0, 0);

		foreach (GameObject p in Personajes) {
			p.GetComponent<RawImage> ().enabled = false;
		}

		// The first character appears after half a second; after that, Update paces new ones.
		Invoke ("showPersonaje", 0.5f);

	}

	public void TerminarJuego ()
	{
		JuegoIniciado = false;
		tiempoContador = 0;	
		JuegoNivel = 0;

		foreach (GameObject p in Premios) {
			p.GetComponent<RawImage> ().enabled = false;
		}

		// The seller code field appears 1.5 s after the prize screen, through
		// activarFinalizacionPremio.
		Invoke ("activarFinalizacionPremio", 1.5f);
		txtResultadoFinal.text = txtResultado.text;
		selectPremio ();

		menu.showPremios ();




	}

	public void DetenerJuego ()
	{
		JuegoIniciado = false;
		tiempoContador = 0;	
		JuegoNivel = 0;
		Resultado = 0;
	}

	public void EstablecerNivel (int nivel)
	{
		JuegoNivel = nivel;
	}

	public void sumaResultado (GameObject obj)
	{
		Resultado += 20;
		txtResultado.text = Resultado.ToString ("F0");

		// The marker is parented to the touched object so it shows on top of it, then detached
		// after 0.5 s.
		RespuestaSI.transform.parent = obj.transform;
		RespuestaSI.transform.localPosition = new Vector3 (0, 0, 0);

		Invoke ("hiddenRespuestaSI", 0.5f);


	}

	public void restaResultado (GameObject obj)
	{
		// Because the score moves in steps of 20, this check keeps it from going below 0. At 0, no
		// NO marker is shown either.
		if (Resultado > 0) {
			Resultado -= 20;
			txtResultado.text = Resultado.ToString ("F0");

			RespuestaNO.transform.parent = obj.transform;
			RespuestaNO.transform.localPosition = new Vector3 (0, 0, 0);

			Invoke ("hiddenRespuestaNO", 0.5f);
		}
	}

	private void hiddenRespuestaNO ()
	{
		RespuestaNO.transform.parent = null;
		RespuestaNO.transform.localPosition = new Vector3 (5000, 0, 0);
	}

	private void hiddenRespuestaSI ()
	{
		RespuestaSI.transform.parent = null;
		RespuestaSI.transform.localPosition = new Vector3 (5000, 0, 0);
	}

	private void showPersonaje ()
	{
		foreach (GameObject p in Personajes) {
			p.GetComponent<RawImage> ().enabled = false;
			// Buttons are re-enabled here because ObjController disables a button when it is
			// touched.
			p.GetComponent<Button> ().enabled = true;
		}

		int maxPersonajes = Personajes.Length;
		if (JuegoNivel == 1) {
			// On level 1, only the first LimitePersonajesNivel1 entries are used.
			maxPersonajes = LimitePersonajesNivel1;
		}


		// The int overload of Random.Range excludes the max, so with maxPersonajes 9 this picks
		// 0–7. A repeat of the previous index is bumped by one, to 8 in that case. An index past
		// the last element becomes 1.
		int i = UnityEngine.Random.Range (0, maxPersonajes - 1);
		if (i == indicePersonajeAnterior) {
			i++;
		}
		if (i > Personajes.Length - 1) {
			i = 1;
		}

		indicePersonajeAnterior = i;
		Personajes [i].GetComponent<RawImage> ().enabled = true;
	
	}


	private void activarFinalizacionPremio ()
	{
		inpCodigoVendedor.gameObject.SetActive (true);
	}


	public void validateCodigoVendedor ()
	{
		// On a match with the fixed seller code, the app returns to the splash screen.
		if (inpCodigoVendedor.text == "123456") {
			menu.showSplash ();
		}
	}

	private void selectPremio ()
	{
		bool hayPremioPosible = false;
		bool hayGolosinas = false;
		//Buscar si esta sucursal tiene premios disponibles

		SucursalClass sucursal = new SucursalClass ();



		// Uses the last non-null branch with a nonzero Nro. After aceptarSucursal, that is the
		// only one left.
		foreach (SucursalClass suc in data.Data.Sucursales) {
			if (suc != null && suc.Nro != 0) {
				sucursal = suc;
			}
		}

		hayPremioPosible = false;
		foreach (DiasClass d in sucursal.Dias) {
			if (d.Dia == DateTime.Now.Day) {
				hayPremioPosible = true;
			}
		}

	
		int dia = DateTime.Now.Day;
		int premioSeleccionado = 0;

		// Slots 0–5 always mean no prize. Slots 6–9 are switched on when today's list names a
		// prize. Because slots 0–5 are always set, the draw loop below always ends. For example,
		// with only "mochila217" listed, 7 slots are live and slot 6 has a 1-in-7 chance.
		int[] probabilidad = new int[10];
		for (int p = 0; p < probabilidad.Length; p++) {
			probabilidad [p] = 0;
		}
		probabilidad [0] = 1;//Nada 
		probabilidad [1] = 1;//Nada 
		probabilidad [2] = 1;//Nada 
		probabilidad [3] = 1;//Nada 
		probabilidad [4] = 1;//Nada 
		probabilidad [5] = 1;//Nada 


		if (hayPremioPosible) {
			// From here on this stays true only if today's list has at least one non-empty prize
			// string.
			hayPremioPosible = false;


			foreach (DiasClass d in sucursal.Dias) {
				if (d.Dia == dia) {
					foreach (string p in d.Premios) {
						if (p != string.Empty) {
							hayPremioPosible = true;
							hayGolosinas = true;
						}
						switch (p) {
						case "mochila217":
							probabilidad [6] = 1;
							break;
						case "mochila219":
							probabilidad [8] = 1;
							break;
						case "motoE":
							probabilidad [9] = 1;
							break;
							case "motoXplay":
								probabilidad [7] = 1;
							break;


						}
					}
				}
			}
		}



		if (Resultado == 0) {
			Debug.Log ("No hay puntos");
			premioSeleccionado = 0;
			hayPremioPosible = false;
		}

		if (hayPremioPosible) {
			hayPremioPosible = false;

			// Prizes can only be drawn from 11:00 to 12:59 or from 18:00 onward (hours 11–12 and
			// 18–23).
			int hora = int.Parse (DateTime.Now.ToString ("HH"));

			if (hora > 10 && hora < 13) {
				hayPremioPosible = true;
			}
			if (hora > 17) {
				hayPremioPosible = true;
			}

		}
		if (hayPremioPosible) {
			premioSeleccionado = UnityEngine.Random.Range (0, probabilidad.Length);

			do {

				premioSeleccionado = UnityEngine.Random.Range (0, probabilidad.Length);
			
			} while(probabilidad[premioSeleccionado] == 0);

			// Every 15th eligible draw is forced to a major prize, taking the first live slot in
			// the order 6, 8, 9, 7.
			if (hayGolosinas) {
				intentosGolosinas++;
				if (intentosGolosinas >= 15) {
					if (probabilidad [6] == 1) {
						premioSeleccionado = 6;
					} else if (probabilidad [8] == 1) {
						premioSeleccionado = 8;
					} else if (probabilidad [9] == 1) {
						premioSeleccionado = 9;
					} else if (probabilidad [7] == 1) {
						premioSeleccionado = 7;
					}
					Debug.Log ("Muchas Golosinas, fuezo premio importante: " + premioSeleccionado);
					intentosGolosinas = 0;
				}
			}
				


			if (premioEntregado > 0) {
				Debug.Log ("Ya entregue un premio importante, fuerzo golosinas");
				premioEntregado--;
				premioSeleccionado = 0;
			}

			Debug.Log ("Resultado1:" + premioSeleccionado);

			// Any of the no-prize slots 0–5 collapses to index 0 of Premios.
			if (premioSeleccionado >= 0 && premioSeleccionado <= 5) {
				premioSeleccionado = 0;
			}



			if (premioSeleccionado != 0) {
				int indice = 0;
				foreach (SucursalClass suc in data.Data.Sucursales) {
					if (suc != null && suc.Nro != 0) {
						foreach (DiasClass d in suc.Dias) {
							if (d.Dia == dia) {
								string pSelecionado = string.Empty;
								// Maps a slot to its Premios index (6→1, 8→2, 9→3, 7→4). The
								// matching string is cleared from today's list so it is used up.
								// If the string is not found, the result falls back to 0.
								switch (premioSeleccionado) {
								case 6:
									pSelecionado = "mochila217";
									indice = 1;
									break;
								case 7:
									pSelecionado = "motoXplay";
									indice = 4;
									break;
								case 8:
									pSelecionado = "mochila219";
									indice = 2;
									break;
								case 9:
									pSelecionado = "motoE";
									indice = 3;
									break;

								}	

								Debug.Log ("busco premio:" + pSelecionado);
								bool encontrado = false;
								for (int i = 0; i < d.Premios.Length; i++) {
									if (d.Premios [i] == pSelecionado) {
										Debug.Log ("Encontro premioA:" + d.Premios [i]);
										d.Premios [i] = string.Empty;
										Debug.Log ("Encontro premioB:" + d.Premios [i]);
										encontrado = true;
										break;
									}
								}

								if (!encontrado) {
									indice = 0;
								}
							}
						}
					}
				}
				premioSeleccionado = indice;

			} 

		}


		Debug.Log ("Premio Resultado:" + premioSeleccionado);

		Premios [premioSeleccionado].GetComponent<RawImage> ().enabled = true;

		// Persists the used-up prize strings so they survive a restart.
		data.SaveData ();

	}
}
