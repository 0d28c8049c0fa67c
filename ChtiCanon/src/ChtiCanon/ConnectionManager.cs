using System; 
using System.Net; 
using System.Net.Sockets; 
using System.Runtime.Serialization.Formatters; 
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading; 
using System.Windows.Forms; 
using Shared; 
using Message = Shared.Message;

namespace ChtiCanon
{
	/// <summary>
	/// Manages the connection to the server and allows Packet Receiving per event, and sending packets. 
	/// </summary>
	public class ConnectionManager 
	{
		/// <summary>
		/// Fired when a message arrived.
		/// </summary>
		private event EventHandler<Message> _message; 
		public event EventHandler<Message> message 
		{
			add{_message+=value;}
			remove{_message-=value;}
		}

		/// <summary>
		/// Fired when a new users list arrived.
		/// </summary>
		private event EventHandler<Users> _users; 
		public event EventHandler<Users> users 
		{ 
			add {_users+=value;}
			remove {_users-=value;}
		}

		/// <summary>
		/// Fired when a winner has been found.
		/// </summary>
		private event EventHandler<User> _winner;
		public event EventHandler<User> winner 
		{
			add {_winner+=value;}
			remove {_winner-=value;}
		}

		/// <summary>
		/// Fired when a user shoot. 
		/// </summary>
		private event EventHandler<Shoot> _shoot; 
		public event EventHandler<Shoot> shoot 
		{
			add {_shoot+=value;}
			remove {_shoot-=value;}
		}

		/// <summary>
		/// Fired when a user changed his angle.
		/// </summary>
		private event EventHandler<Angle> _angle; 
		public event EventHandler<Angle> angle 
		{ 
			add {_angle+=value;}
			remove {_angle-=value;}
		}

		/// <summary>
		/// Fired when the game changed.
		/// </summary>
		private event EventHandler<Game> _game; 
		public event EventHandler<Game> game 
		{ 
			add {_game+=value;}
			remove {_game-=value;}
		}

		/// <summary>
		/// Fired when the round changed. 
		/// </summary>
		private event EventHandler<Round> _round; 
		public event EventHandler<Round> round 
		{
			add {_round+=value;}
			remove {_round-=value;}
		}

		/// <summary>
		/// Returns the ID of the client.
		/// </summary>
		public int ID
		{
			get {return _ID;} 
		} 

		
		private NetworkStream ns; // the binary stream for sending and receiving
		private int _ID; // our ID 
		private BinaryFormatter bf=new BinaryFormatter{Binder=new SharedTypesBinder()}; // the formatter, for Shared's types only
		private volatile bool closed; // set by Close: the end of the connection is then no loss

		/// <summary>
		/// Initializes the ConnectionManager and tries to connect to a server. 
		/// </summary>
		/// <param name="ip">The IpAdress of the server.</param>
		/// <param name="port">The port on the server.</param>
		public ConnectionManager(IPAddress ip, int port)
		{
			TcpClient sock; 
			sock=new TcpClient(); 
			sock.Connect(ip,port); 
			ns=sock.GetStream(); // get the netwrok stream  
			
			// The receive loop runs until reading fails, and every failure, the one caused by
			// Close included, goes to dead.
			new Thread( delegate()  // start the receive thread
			{ 
				try 
				{
					while(true) // wait for messages 
					{ 
						object o=bf.Deserialize(ns); // read next piece 

						// test for message
						if(o is Message) 
						{
							while(_message==null) Thread.Sleep(100);
							_message(this,(Message)o); 
						}
						// test for users list
						else if(o is Users) 
						{
							while(_users==null) Thread.Sleep(100);
							_users(this,(Users)o); 
						}
						// test for winner 
						else if(o is User) 
						{
							while(_winner==null) Thread.Sleep(100);
							_winner(this,(User)o); 
						}
						// test for a user shooting 
						else if(o is Shoot) 
						{
							while(_shoot==null) Thread.Sleep(100);
							_shoot(this,(Shoot)o); 
						}
						// test for a user changing his angle 
						else if(o is Angle)
						{
							while(_angle==null) Thread.Sleep(100);
							_angle(this,(Angle)o); 
						}
						// test for the server changed a game
						else if(o is Game) 
						{
							while(_game==null) Thread.Sleep(100);
							_game(this,(Game)o); 
						}
						// test for the server changed a round
						else if(o is Round)
						{
							while(_round==null) Thread.Sleep(100);
							_round(this,(Round)o); 
						}
						// test for our id 
						else if(o is int)
						{
							// The server sends our ID as a bare int, so ID reads 0 until it
							// arrives; objects of other types are skipped.
							_ID=(int)o;
						}
					} 
				}
				catch(Exception err)
				{
					dead(err); 
				}                                                                                                                                         
			}).Start();
		}
		
		/// <summary>
		/// Sends an object(!serializable) to the server.
		/// </summary>
		/// <param name="o"></param>
		public void send(object o) 
		{
			try 
			{
				bf.Serialize(ns,o);  
			} 
			catch(Exception err) 
			{
				// A failed send ends the process unless Close was called first.
				dead(err); 
			}
		}		

		/// <summary>
		/// Close the connection.
		/// </summary>
		public void Close() 
		{
			// Set before sending and closing, so the failures these cause are not reported as a
			// lost connection.
			closed=true; 
			send(new Close()); 
			ns.Close(); 
		}
 
		/// <summary>
		/// Fired when a network exception occurs. 
		/// </summary>
		/// <param name="ex"></param>
		private void dead(Exception ex)
		{
			if(closed) 
				return; 
			// Unless Close was called first, a network failure shows this box and then ends the
			// whole process with code 1.
			MessageBox.Show("Server connection lost\n"+ex.Message,"ChtiCanon",MessageBoxButtons.OK,MessageBoxIcon.Error);
			Environment.Exit(1);
		}
	}
}
