using System;
using System.Collections.Generic;
using System.Threading;

namespace wpcommon
{
	/// <summary>
	/// Summary description for ThreadPool.
	/// </summary>
	public class 	ThreadPool<T>
	{
		/// <summary>
		/// Every worker is kept here so Dispose can join or abort it; a thread that failed to start
		/// is never added.
		/// </summary>
		private List<Thread>threadStore=new List<Thread>();
		private System.Object objectQueueSynchronization=new System.Object();

		/// <summary>
		/// Queue and in-progress list are guarded by objectQueueSynchronization; touching them from
		/// outside without that lock races the workers.
		/// </summary>
		public Queue<T>	ProcessedObjectsQueue = new Queue<T>();
		public List<T>		ObjectsInProgressQueue = new List<T>();
		private AutoResetEvent	processingDone = new AutoResetEvent(false);
		/// <summary>
		/// Number of workers and of per-worker events; it must match
		/// threadProcessObjectsEvent.Length because workers find their event by index.
		/// </summary>
		private int		threadCount=1;

		public ThreadPool(int threadCount) 
		{
			this.threadCount=threadCount;
			
			StartThreads();
			
			// The last pool constructed for a given T becomes the shared Instance, replacing any
			// earlier one.
			ThreadPool<T>.instance = this;
		}
		
		public ThreadPool(bool processAllObjectsInQueueBeforeDispose,int threadCount)
		{
			this.processAllObjectsInQueueBeforeDispose = processAllObjectsInQueueBeforeDispose;
			this.threadCount=threadCount;
						
			StartThreads();
			
			ThreadPool<T>.instance = this;
		}

		private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		
		private		  bool disposeThreads=false;
		private		  bool processAllObjectsInQueueBeforeDispose=false;

		private		  AutoResetEvent[]  threadProcessObjectsEvent;
		/// <summary>
		/// Null until the first send, which runs Initialize; SendObjectsForProcessing reads .Value
		/// and relies on this being set by then.
		/// </summary>
		private Nullable<bool> threadStarted = null;
		
		/// <summary>
		/// One instance per closed generic type, so each T has its own shared pool.
		/// </summary>
		private static ThreadPool<T> instance=null;
		
		public delegate void ThreadPoolEventHandler(Object sender, ThreadPoolEventArgs<T> e);
		public event ThreadPoolEventHandler ThreadPoolEvent = null;		
		public event ThreadPoolEventHandler	ThreadPoolError = null;
		
		/// <summary>
		/// Instance property
		/// </summary>
		public static ThreadPool<T> Instance
		{
			get
			{
				// This check-then-create is not locked, so two first callers on different threads
				// can each build a 30-thread pool.
				if(ThreadPool<T>.instance == null)
				{
					_log.Debug("Create singleton object on demand, with default 30 thread which com from MailServer");
					_log.Debug("in context of work with type: "+typeof(T).ToString());
					
					ThreadPool<T>.instance = new ThreadPool<T>(30);
				}
				
				return ThreadPool<T>.instance;
			}
		}
		
		/// <summary>
		/// Starts threads
		/// </summary>
		private void StartThreads()
		{
			
			// preparation for threadpool
			threadProcessObjectsEvent = new AutoResetEvent[threadCount];
	
			// start worker threads
			for(int i = 0; i < threadCount; i++)
			{
				_log.Debug("Create thread main operation from thread pool ... tread id:"+i.ToString());
				
				try
				{
					// create event and thread
					threadProcessObjectsEvent[i] = new AutoResetEvent(false);
					Thread work = new Thread(new ThreadStart(ThreadDispatch));
					// The five-digit suffix is parsed back as the thread index in
					// ThreadDispatchInternal, so this name format must not change.
					work.Name = "StartThreads_thread_"+i.ToString("00000");
					
					threadStore.Add(work);
					
					// start thread
					work.Start();
				}
				catch(ThreadStartException ts)
				{
					_log.Error("Thread pool create and start failed on thread with index"+i.ToString()+"oc exception:"+ts.ToString());
					_log.Error("in context of work with type: "+typeof(T).ToString());
					continue;
				}
			} // end for
		}
		
		/// <summary>
		/// Sends objects to thread pool for processing
		/// </summary>
		/// <param name="objectList">objects</param>
		public void SendObjectsForProcessing(List<T> objectList)
		{
			// automatic start threads
			if(threadStarted == null)
				this.Initialize();
			
			// Duplicates are dropped: an object already waiting or in progress is not queued
			// again, using the type's equality.
			lock (objectQueueSynchronization)
			{
				// Insert object in queue
				if(null != objectList)
				{
					foreach(T obj in objectList)
					{
						if(false == ProcessedObjectsQueue.Contains(obj))
						{
							if(false == ObjectsInProgressQueue.Contains(obj))
							{
								// this object will be processed
								ProcessedObjectsQueue.Enqueue(obj);
							}
						}
					}
				}
				else
				{
					// A null list enqueues default(T); workers skip null objects, so for reference
					// types this only wakes a worker.
					ProcessedObjectsQueue.Enqueue(default(T));
				}
			}
			
			// signal event so waiting thread will process objects
			if(threadStarted.Value == true)
			{
				// Every worker is woken, not just one, so idle threads all recheck the queue.
				for(int i = 0; i < threadCount; i++)
				{
					bool ret=threadProcessObjectsEvent[i].Set();
				}
				bool ret_p=processingDone.Set();

			}
		}		
		
		/// <summary>
		/// Called on the first send ("lazy start"); marks the pool as started 
		/// and signals the worker threads so they begin processing queued objects.
		/// </summary>
		protected void Initialize()
		{
			// Set to false first, so threadStarted is never null while this runs.
			threadStarted = new Nullable<bool>(false);
			
			// Thread did not has name
			if(Thread.CurrentThread.Name == null)
				Thread.CurrentThread.Name = "Initialize";
			_log.Debug("(1)Threadpool thread start processing");
			_log.Debug("in context of work with type: "+typeof(T).ToString());
			
			// Thread now started
			threadStarted = new Nullable<bool>(true);
			
			// Initiate thread that can start to process background objects
			for(int i = 0; i < threadCount; i++)
				threadProcessObjectsEvent[i].Set();
				
			bool ret_p=processingDone.Set();
		}	
		
		/// <summary>
		/// Thread dispatch method
		/// </summary>
		private void  ThreadDispatch()
		{
			ThreadDispatchInternal();
		}
		
		/// <summary>
		/// Processes queued objects until the pool is disposed, then aborts the thread.
		/// </summary>
		private void ThreadDispatchInternal()
		{
			bool boolContinue = false;
			while(false == boolContinue)
			{
				// Get object for processing
				T thisobject = default(T);
				
				bool gotObject = false;
				// Dequeue and move to the in-progress list in one lock, so a send never sees the
				// object in neither collection and queues it twice.
				lock (objectQueueSynchronization)
				{
					if(ProcessedObjectsQueue.Count > 0)
					{
						thisobject = ProcessedObjectsQueue.Dequeue();
						// add object to in progress queue
						ObjectsInProgressQueue.Add(thisobject);
						gotObject = true;
					}
					else
					{
						gotObject = false;
					}
				}
				
				if(false == gotObject)
				{
					// Shutdown is checked only when the queue is empty, so with a drain request
					// all queued items are processed first.
					if(this.disposeThreads == true)
					{
						_log.Debug("Dispose thread abort");
						_log.Debug("in context of work with type: "+typeof(T).ToString()+"th.Name: "+Thread.CurrentThread.Name);
						Thread.CurrentThread.Abort();
						return;
					}
					
					// Because we are using synchronization waitHandle, we must only set proper event to continue in processing
					int threadIndex = System.Convert.ToInt32(Thread.CurrentThread.Name.Replace("StartThreads_thread_",""));
					// After waking, the loop goes round again to dequeue; thisobject is still
					// default here, so nothing is processed on this pass.
					bool ret=threadProcessObjectsEvent[threadIndex].WaitOne();
				}
				
				// Null objects, e.g. the one queued for a null list, are removed from the queue
				// without any handler call.
				if(null != thisobject)
				{
					// We are in core of the objects ... and we can send event to subscriber
					if(null != ThreadPoolEvent)
					{
						// Get thread index
						int threadIndex = System.Convert.ToInt32(Thread.CurrentThread.Name.Replace("StartThreads_thread_",""));
						
						ThreadPoolEventArgs<T> args = new ThreadPoolEventArgs<T>();
										
						// Set args variable
						args.ProcessedObject = thisobject;
						args.ThreadIndex = threadIndex;
						
						try
						{
							
							// send event
							this.ThreadPoolEvent(this, args);

							if(args.ClassInstance != null)
							{
								// get type and method info
								Type type = args.ClassInstance.GetType();
								System.Reflection.MethodInfo meth = null;
							
								// Without ParamTypes the lookup is by name only, so an overloaded
								// method name throws AmbiguousMatchException, which goes to
								// ThreadPoolError.
								if(args.ParamTypes == null)
									meth = type.GetMethod(args.MethodName);
								else
									meth = type.GetMethod(args.MethodName, args.ParamTypes);

								// invoke method
								meth.Invoke(args.ClassInstance, args.Parameters);
							}
						}
						catch(Exception e)
						{
							// fire the event if present
							if(null != ThreadPoolError)
							{
								// set exception so handler could use it
								args.Exception = e;
								
								// send event				
								this.ThreadPoolError(this, args);
							}
						}
					}
					
					// Finish processing of thisobject and remove it from in-processing-queue
					lock (objectQueueSynchronization)
					{
						// Only after this removal can the same object be queued again.
						bool ret=ObjectsInProgressQueue.Remove(thisobject);
					}
                    // Each worker pauses one second after every processed object, which limits
                    // throughput to about threadCount objects per second.
                    System.Threading.Thread.Sleep(1000);
				}
			}
		}	
			
		/// <summary>
		/// Stops the worker threads
		/// </summary>
		public void Dispose()
		{
			// When the constructor asked for a full drain, workers finish the queue and exit, and
			// this call blocks until all have ended.
			if( processAllObjectsInQueueBeforeDispose == true)
			{
				// request to abort threads
				this.disposeThreads = true;

				// wake waiting threads so they can see the dispose request
				for(int i = 0; i < threadProcessObjectsEvent.Length; i++)
				{
					if(threadProcessObjectsEvent[i] != null)
						threadProcessObjectsEvent[i].Set();
				}

				for(int i = 0; i < threadStore.Count; i++)
				{
					threadStore[i].Join();// wait to compile queue :-(

				}
				return;
			}
			else
			{
				// Otherwise workers are aborted at once; queued and in-progress objects are left
				// unprocessed.
				for(int i = 0; i < threadStore.Count; i++)
				{
					// processing is potencialy broke
					threadStore[i].Abort();
				}
			}
		}
	}
}
