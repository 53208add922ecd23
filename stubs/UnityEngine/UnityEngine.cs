// Stand-in for the Unity engine: only the members the game's scripts and its host call, doing the
// real work (scene objects, frames, Invoke, coroutines, JSON, HTTP). Engine.Frame is the stand-in's own
// loop; the host builds the scene and calls it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
	public struct Vector3
	{
		public float x, y, z;

		public Vector3 (float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}
	}

	public class Component
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform => gameObject.transform;

		public T GetComponent<T> () => gameObject.GetComponent<T> ();
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		/// <summary>
		/// Later steps run one per Frame whatever the coroutine yields; Unity instead waits on the
		/// yielded value, such as a WWW until it is done.
		/// </summary>
		public void StartCoroutine (IEnumerator rutina)
		{
			if (Engine.Step (rutina))
				Engine.rutinas.Add (rutina);
		}

		public void Invoke (string metodo, float segundos) => Engine.invokes.Add ((this, metodo, Engine.time + segundos));
	}

	public class Transform : Component
	{
		Transform padre;
		readonly List<Transform> hijos = new List<Transform> ();
		public Vector3 localPosition;

		public Transform parent {
			get => padre;
			set {
				padre?.hijos.Remove (this);
				padre = value;
				padre?.hijos.Add (this);
			}
		}

		/// <summary>
		/// Only direct children by exact name here; Unity's Transform.Find also takes a
		/// slash-separated path.
		/// </summary>
		public Transform Find (string nombre) => hijos.FirstOrDefault (h => h.gameObject.name == nombre);
	}

	public class GameObject
	{
		public string name;
		public readonly Transform transform;
		readonly List<Component> componentes = new List<Component> ();

		public bool activeSelf { get; private set; } = true;

		public GameObject (string name)
		{
			this.name = name;
			Engine.objetos.Add (this);
			transform = AddComponent<Transform> ();
		}

		/// <summary>
		/// Finds inactive objects too in this stub, unlike Unity, which returns only active ones.
		/// </summary>
		public static GameObject Find (string name) => Engine.objetos.FirstOrDefault (o => o.name == name);

		/// <summary>
		/// Awake and OnEnable are not called here, unlike Unity, which calls them inside
		/// AddComponent; Start waits for the next Frame.
		/// </summary>
		public T AddComponent<T> () where T : Component, new()
		{
			T c = new T { gameObject = this };
			componentes.Add (c);
			if (c is MonoBehaviour m)
				Engine.nuevos.Add (m);
			return c;
		}

		public T GetComponent<T> () => componentes.OfType<T> ().FirstOrDefault ();

		public void SetActive (bool valor) => activeSelf = valor;
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
	}

	public static class Random
	{
		public static int Range (int min, int max) => System.Random.Shared.Next (min, max);
	}

	public static class Debug
	{
		public static void Log (object mensaje) => Console.WriteLine (mensaje);
	}

	public static class Application
	{
		public static string persistentDataPath;
	}

	public static class JsonUtility
	{
		static readonly JsonSerializerOptions opciones = new JsonSerializerOptions { IncludeFields = true };

		public static T FromJson<T> (string json) => JsonSerializer.Deserialize<T> (json, opciones);

		public static string ToJson (object obj) => JsonSerializer.Serialize (obj, obj.GetType (), opciones);
	}

	public class WWW
	{
		static readonly HttpClient cliente = new HttpClient ();
		readonly Task<string> respuesta;
		public readonly string url;

		public WWW (string url)
		{
			this.url = url;
			respuesta = Pedir (url);
		}

		static async Task<string> Pedir (string url)
		{
			try {
				using HttpResponseMessage r = await cliente.GetAsync (url);
				return await r.Content.ReadAsStringAsync ();
			} catch (Exception) {
				return string.Empty;
			}
		}

		public bool isDone => respuesta.IsCompleted;

		public string text => isDone ? respuesta.Result : string.Empty;
	}

	// The engine loop: one Frame runs Start once for each new MonoBehaviour, Update on those of active
	// objects, then the due Invokes and one step of each coroutine; an exception is printed and the frame goes on.
	public static class Engine
	{
		internal static readonly List<GameObject> objetos = new List<GameObject> ();
		internal static readonly List<MonoBehaviour> nuevos = new List<MonoBehaviour> ();
		static readonly List<MonoBehaviour> iniciados = new List<MonoBehaviour> ();
		internal static readonly List<(MonoBehaviour quien, string metodo, float cuando)> invokes = new List<(MonoBehaviour, string, float)> ();
		internal static readonly List<IEnumerator> rutinas = new List<IEnumerator> ();
		internal static float time;

		public static void NewScene ()
		{
			objetos.Clear ();
			nuevos.Clear ();
			iniciados.Clear ();
			invokes.Clear ();
			rutinas.Clear ();
			time = 0;
		}

		public static void Frame (float deltaTime)
		{
			Time.deltaTime = deltaTime;
			time += deltaTime;
			MonoBehaviour[] aIniciar = nuevos.ToArray ();
			nuevos.Clear ();
			foreach (MonoBehaviour m in aIniciar) {
				Call (m, "Start");
				iniciados.Add (m);
			}
			// Update needs only the object's own activeSelf here; Unity also needs the behaviour
			// enabled and every parent active.
			foreach (MonoBehaviour m in iniciados.ToArray ())
				if (m.gameObject.activeSelf)
					Call (m, "Update");
			foreach (var i in invokes.Where (i => i.cuando <= time).ToArray ()) {
				invokes.Remove (i);
				Call (i.quien, i.metodo);
			}
			foreach (IEnumerator r in rutinas.ToArray ())
				if (!Step (r))
					rutinas.Remove (r);
		}

		// One step of a coroutine; false once it has ended or thrown.
		internal static bool Step (IEnumerator rutina)
		{
			try {
				return rutina.MoveNext ();
			} catch (Exception e) {
				Console.WriteLine (e);
				return false;
			}
		}

		static void Call (MonoBehaviour m, string metodo)
		{
			try {
				m.GetType ().GetMethod (metodo, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke (m, null);
			} catch (TargetInvocationException e) {
				Console.WriteLine (e.InnerException);
			}
		}
	}
}

namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		public string text = string.Empty;
	}

	public class InputField : Behaviour
	{
		public string text = string.Empty;
	}

	public class RawImage : Behaviour
	{
	}

	public class Button : Behaviour
	{
	}
}

// The scripts only name these two namespaces; a namespace exists once a type stands in it.
namespace UnityEngine.Networking
{
	class Vacio
	{
	}
}

namespace UnityEngine.EventSystems
{
	class Vacio
	{
	}
}
