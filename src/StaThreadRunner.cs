/// <summary>
/// Runs a delegate on a fresh STA thread and waits for it; the lock on the type runs concurrent
/// callers one after another.
/// </summary>
public class StaThreadRunner
{
	public static void RunOnStaThread(System.Threading.ThreadStart threadStart)
	{
		lock (typeof(StaThreadRunner))
		{
			System.Threading.Thread thread = new System.Threading.Thread (threadStart);
		
			thread.ApartmentState = System.Threading.ApartmentState.STA;
			thread.Start ();
			thread.Join ();
		}
	}
}
