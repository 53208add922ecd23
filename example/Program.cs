// The host's part: builds the scene, runs frames in real time and reads one command a line from
// standard input, printing the screen after each. Usage: dotnet run --project example -- URL FOLDER
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

Escena escena = new Escena (args [0], args [1]);
BlockingCollection<string> lineas = new BlockingCollection<string> ();
// Console.ReadLine blocks, so this thread queues lines while the main loop keeps running frames;
// CompleteAdding at the end of input lets the loop end.
new Thread (() => {
	string l;
	while ((l = Console.ReadLine ()) != null)
		lineas.Add (l);
	lineas.CompleteAdding ();
}) { IsBackground = true }.Start ();

Stopwatch reloj = Stopwatch.StartNew ();
double anterior = 0, esperarHasta = 0;
bool esperando = false;
// Runs until input has ended and every line is taken, unless a wait is still pending.
while (esperando || !lineas.IsCompleted) {
	Thread.Sleep (20);
	double ahora = reloj.Elapsed.TotalSeconds;
	// Each frame gets the real seconds since the last one, so engine time follows the clock, at
	// about one frame every 20 ms.
	Engine.Frame ((float)(ahora - anterior));
	anterior = ahora;
	// During a wait frames keep running but no line is taken; the screen is printed once, when the
	// wait ends.
	if (esperando) {
		if (ahora < esperarHasta)
			continue;
		esperando = false;
		Pantalla ();
	}
	if (!lineas.TryTake (out string linea))
		continue;
	// Splits into order and value: jugar 2 gives jugar and 2, while menu alone gives an empty
	// value.
	string[] partes = linea.Trim ().Split (' ', 2);
	string valor = partes.Length > 1 ? partes [1] : string.Empty;
	Console.WriteLine ("> " + linea);
	if (partes [0] == "esperar") {
		// Invariant culture, so esperar 1.5 means one and a half seconds under any locale.
		esperarHasta = ahora + double.Parse (valor, System.Globalization.CultureInfo.InvariantCulture);
		esperando = true;
	} else {
		if (!escena.Tocar (partes [0], valor))
			Console.WriteLine ("No está en pantalla: nada pasa.");
		Pantalla ();
	}
}

void Pantalla ()
{
	AppController app = escena.App;
	// Name of the object the marker hangs from, or fuera when it has no parent.
	string Donde (GameObject marca) => marca.transform.parent?.gameObject.name ?? "fuera";
	Console.WriteLine ($"[{escena.Ventana?.name}] panel: {(Escena.EnPantalla (escena.Data.Configuracion) ? "en pantalla" : "oculto")}");
	Console.WriteLine ($"  {escena.Data.Configuracion.transform.Find ("now").GetComponent<Text> ().text} | sucursal: {escena.Data.TxtSucursal.text}");
	Console.WriteLine ($"  tiempo: {app.txtTiempo.text} | resultado: {app.txtResultado.text} | final: {app.txtResultadoFinal.text}");
	if (escena.Ventana == escena.Menu.WindowJuego) {
		Console.WriteLine ("  personajes: " + string.Join (", ", Enumerable.Range (0, app.Personajes.Length).Where (i => app.Personajes [i].GetComponent<RawImage> ().enabled)
			.Select (i => i + " " + app.Personajes [i].GetComponent<ObjController> ().Tipo)));
		Console.WriteLine ($"  SI: {Donde (app.RespuestaSI)} | NO: {Donde (app.RespuestaNO)}");
	}
	if (escena.Ventana == escena.Menu.WindowPremios)
		Console.WriteLine ($"  premio: {app.Premios.FirstOrDefault (p => p.GetComponent<RawImage> ().enabled)?.name} | codigo: {(app.inpCodigoVendedor.gameObject.activeSelf ? "activo" : "inactivo")}");
}
