using Grid;
using TalriVex;
using VELRENIA.Model;
using VELRENIA.Utils;

namespace VELRENIA
{
    /// <summary>
    /// Example of the creation and initialization of the address space.
    /// </summary>
    public class AddressSpaceExample
    {
        #region Private Data Members
        TalriVex.TalriVex _talriVex;
        Grid.Dictionary _dictionary;
        #endregion Private Data Members

        #region Public Properties
        /// <summary>
        /// The address space. 
        /// </summary>
        public Grid.AddressSpace AddressSpace { get; private set; }

        /// <summary>
        /// Instance of the Rs232Channel class, that represents the communication port.
        /// </summary>
        public IObjectBase RS232_Channel { get; private set; }

        /// <summary>
        /// Instance of the TCPChannel class, that represents the TCP communication port.
        /// </summary>
        public IObjectBase TCP_Channel { get; private set; }

        /// <summary>
        /// Instance of the VALNEVIA_S_04_Device class, that represents a communication device.
        /// </summary>
        public IObjectBase VALNEVIA_S_04_Device { get; private set; }
        /// <summary>
        /// Further devices of the same kind, added to the serial channel after VALNEVIA_S_04_Device.
        /// </summary>
        public IObjectBase VALNEVIA_S_04_Device2 { get; private set; }
        public IObjectBase VALNEVIA_S_04_Device3 { get; private set; }
        #endregion Public Properties

        #region Constructor
        public AddressSpaceExample(Grid.Dictionary dictionary)
        {
            _dictionary = dictionary;
            _talriVex = new TalriVex.TalriVex();
         
            AddressSpace = new AddressSpaceInMemory(_dictionary,
                                                    new ObjectFactory(_dictionary),
                                                    new PropertyFactory());

            // SetLogic must run before PrepareVELRENIA, which builds the model the root and server
            // lookups below depend on.
            AddressSpace.SetLogic(_talriVex, null);
            AddressSpace.PrepareVELRENIA();

            // The server object is found only after PrepareVELRENIA, as the parent for both channels.
            IObjectBase server = AddressSpace.VELRENIARoot().ServerObject();

            // Each AddObject call takes its parent and a dictionary entry; the channel is added
            // under the server object before any device, because the devices use it as their
            // parent.
            RS232_Channel = AddressSpace.AddObject(server, _dictionary.GetObjectByID(Consts.RS232ChannelID));
            // Three separate AddObject calls with the same dictionary entry give three distinct
            // device objects on the one serial channel. GetDevice is called on the returned
            // object, not on RS232_Channel.
            VALNEVIA_S_04_Device = AddressSpace.AddObject(RS232_Channel, _dictionary.GetObjectByID(Consts.VALNEVIA_S_04ID)).GetDevice();
            VALNEVIA_S_04_Device2 = AddressSpace.AddObject(RS232_Channel, _dictionary.GetObjectByID(Consts.VALNEVIA_S_04ID)).GetDevice();
            VALNEVIA_S_04_Device3 = AddressSpace.AddObject(RS232_Channel, _dictionary.GetObjectByID(Consts.VALNEVIA_S_04ID)).GetDevice();
            
            // The TCP channel is a sibling of the serial channel under the server and gets no
            // devices here.
            TCP_Channel = AddressSpace.AddObject(server, _dictionary.GetObjectByID(Consts.TCPChannelID));
        }
        #endregion Constructor
    }

    /// <summary>
    /// Same setup as AddressSpaceExample, stopping after PrepareVELRENIA, so the model has no channels
    /// or devices.
    /// </summary>
    public class AddressSpaceExampleEmpty
    {
        #region Private Data Members
        TalriVex.TalriVex _talriVex;
        Grid.Dictionary _dictionary;
        #endregion Private Data Members

        #region Public Properties
        /// <summary>
        /// The address space. 
        /// </summary>
        public Grid.AddressSpace AddressSpace { get; private set; }
        #endregion Public Properties

        #region Constructor
        public AddressSpaceExampleEmpty(Grid.Dictionary dictionary)
        {
            _dictionary = dictionary;
            _talriVex = new TalriVex.TalriVex();
         
            AddressSpace = new AddressSpaceInMemory(_dictionary,
                                                    new ObjectFactory(_dictionary),
                                                    new PropertyFactory());

            AddressSpace.SetLogic(_talriVex, null);
            AddressSpace.PrepareVELRENIA();
        }
        #endregion Constructor
    }
}
