/*
 * Builds the view-model objects for a Digitool unit's preset screen and its identity and security
 * screen. PresetAction holds one command string. When invoked, it clears the shared data model's
 * channel links and then sends that string through the IoC-resolved CommandSender.
 * PresetLoadSaveClass builds load and save actions, name controls and scenario controls for
 * presets 1 to 8, plus a load-only factory entry 9, and appends the control points to the caller's
 * list. ID_DataModel registers the identity, network and security control points. It keeps
 * CanEditPassword, Locked and CanConfirm in step with the security mode, password edits and the
 * model's ConnectedtoUnit flag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TomUtils;
using DigitoolInterface;
using Caliburn.Micro;
using System.ComponentModel;

namespace BriteNo.Digitool
{
    public class PresetAction
    {
        /// <summary>
        /// The full command text, for example "LOADP 3", sent unchanged by Action.
        /// </summary>
        string str;

        public string Name {
            get
            {
                // Each command built in this file starts with a six-character prefix such as
                // "LOADP " or "SAVEP ", so Substring(6) leaves only the preset number: "SAVEP 4"
                // gives "4".
                return str.Substring(6);
            }
        }

        public PresetAction(string str)
        {
            this.str = str;
        }

        /// <summary>
        /// Channel links are cleared before the command is sent, and only when the IoC object
        /// really is a DigitoolsControlsDataModel.
        /// </summary>
        public void Action()
        {
            var objModel = IoC.GetInstance(null, "DigitoolsControlsDataModel");
            if (objModel is DigitoolsControlsDataModel)
            {
                (objModel as DigitoolsControlsDataModel).ClearChannelLinks();
            }

            ICommandSender sender = IoC.GetInstance(null, "CommandSender") as ICommandSender;
            sender.SendCommand(new DigitoolSingleStringCommand(str));
        }
    }

    public class PresetLoadSaveClass : TomsPropertyChangedBase
    {
        List<PresetAction> _loads;
        public List<PresetAction> Loads
        {
            get
            {
                return _loads;
            }
        }

        List<PresetAction> _saves;
        public List<PresetAction> Saves
        {
            get
            {
                return _saves;
            }
        }

        /// <summary>
        /// When construction finishes, Names has nine entries with the ninth disabled, while Saves
        /// and SCEnas have eight each and Loads has nine.
        /// </summary>
        List<StringControlPoint> _names;
        public List<StringControlPoint> Names
        {
            get
            {
                return _names;
            }
        }

        /// <summary>
        /// One scenario-load check box per user preset, each bound to an indexed PSERIAL command.
        /// </summary>
        List<boolean_ControlPoint> _scenas;
        public List<boolean_ControlPoint> SCEnas
        {
            get
            {
                return _scenas;
            }
        }

        public DigitoolsControlsDataModel Model { get; private set; }

        /// <summary>
        /// Every control point created here is added both to this object's own list and to the
        /// caller's controls list, and each one reports changes to controlChangeHandler.
        /// </summary>
        public PresetLoadSaveClass(List<IControlPoint> controls, PropertyChangedEventHandler controlChangeHandler)
        {
            _loads = new List<PresetAction>();
            _saves = new List<PresetAction>();
            _names = new List<StringControlPoint>();
            _scenas = new List<boolean_ControlPoint>();

            // Model is set only when the IoC lookup returns a DigitoolsControlsDataModel, and
            // Restore depends on it.
            var objModel = IoC.GetInstance(null, "DigitoolsControlsDataModel");
            if (objModel is DigitoolsControlsDataModel)
            {
                Model = objModel as DigitoolsControlsDataModel;
            }

            // create the 8 user presets and thier user controllable names, including the sceanario load check box.
            
            for (int i = 1; i <= 8; ++i)
            {
                // Loop index i runs from 1 to 8, so Loads[0] sends "LOADP 1", Saves[7] sends
                // "SAVEP 8", and the lists line up with Names and SCEnas by position.
                _loads.Add(new PresetAction("LOADP " + i.ToString()));
                _saves.Add(new PresetAction("SAVEP " + i.ToString()));

                boolean_ControlPoint scena = new boolean_ControlPoint(new DigitoolIndexedStringNumericCommand("PSERIAL", i, 0), controlChangeHandler,1,0,0,null);
                // Display names are the preset numbers "1" to "8".
                scena.Name = "" + i;
                _scenas.Add(scena);
                controls.Add(scena);

                // The default name, such as "PNAME3", is used until the unit reports the real one.
                StringControlPoint name = new StringControlPoint(new DigitoolIndexedStringStringCommand("PNAME", i, "PNAME" + i), controlChangeHandler, "PNAME"+i);
                _names.Add(name);
                controls.Add(name);

            }

            // now for the factory default 
            _loads.Add(new PresetAction("LOADP " + 9.ToString()));
            // there is no save to factory presets, so we skip to the _names...only the load is doable
            _names.Add(new StringControlPoint(null, controlChangeHandler, "Factory Default") { Enabled=false});
        }

        /// <summary>
        /// Does the same as invoking the factory entry in Loads (clear links, then send "LOADP 9"),
        /// but sends through Model instead of the CommandSender.
        /// </summary>
        public void Restore()
        {
            Model.ClearChannelLinks();
            Model.SendCommand(new DigitoolSingleStringCommand("LOADP 9"));
        }
    }

    /// <summary>
    /// Each of the three flags has a setter that ANDs the requested value with
    /// model.ConnectedtoUnit, so all of them read false while the unit is disconnected.
    /// </summary>
    public class ID_DataModel:TomsPropertyChangedBase
    {
        StringControlPoint _name;
        StringControlPoint _ip;
        StringControlPoint _subnet;
        StringControlPoint _gateway;
        StringControlPoint _password;
        StringControlPoint _attemptPassword;
        boolean_ControlPoint _dhcp;
        enum_controlPoint _security;

        public DigitoolsControlsDataModel Model { get { return model; } }
        public StringControlPoint Name { get { return _name; } }
        public StringControlPoint TCPIP { get { return _ip; } }
        public StringControlPoint Subnet { get { return _subnet; } }
        public StringControlPoint Gateway { get { return _gateway; } }
        public StringControlPoint Password { get { return _password; } }
        public StringControlPoint AttemptPassword { get { return _attemptPassword; } }
        public boolean_ControlPoint DHCP { get { return _dhcp; } }
        public enum_controlPoint Security { get { return _security; } }
        DigitoolsControlsDataModel model;

        bool _canEditPassword;
        public bool CanEditPassword
        {
            get
            {
                return _canEditPassword;
            }
            set{
                // Example: setting true while disconnected stores false, and if the flag was
                // already false no PropertyChanged is raised.
                var gatedValue = value && model.ConnectedtoUnit;
                if (_canEditPassword != gatedValue)
                {
                    _canEditPassword = gatedValue;
                    OnPropertyChanged("CanEditPassword");
                }
            }
        }

        bool _locked;
        public bool Locked
        {
            get
            {
                return _locked;
            }
            set
            {
                var gatedValue = value && model.ConnectedtoUnit;
                if (_locked != gatedValue)
                {
                    // Any change of Locked while security is not Off sets password editing to
                    // unlocked, still subject to the connection gate.
                    if (_security.Value != 0)
                    {
                        CanEditPassword = !gatedValue;
                    }
                    _locked = gatedValue;
                    
                    // Locking always withdraws a pending Confirm.
                    if (_locked)
                        CanConfirm = false;
                    OnPropertyChanged("Locked");
                }
            }
        }

        /// <summary>
        /// Maps a security mode to the UI state. Modes 2 and 3 lock and block editing. Modes 1 and
        /// 4 unlock and allow editing. Mode 0 unlocks but blocks editing. In every case the
        /// password-attempt field is cleared first.
        /// </summary>
        public void CheckLock(double value)
        {
            AttemptPassword.ValueString = "";

            // locked for remote and mute only mode
            if (value == 2 || value == 3)
            {
                CanConfirm = false;
                CanEditPassword = false;
                Locked = true;
                return;
            }

            // allow for local/remote mode
            if (value != 0)
            {
                // Unlocking through Locked = false below can set CanEditPassword to true again
                // when the security mode is not 0, so this line and the Locked setter agree for
                // modes 1 and 4.
                CanEditPassword = true;
            }
            else
            {
                CanEditPassword = false;
            }

            Locked = false;
            
        }


        /// <summary>
        /// Sends the new password first and the chosen mode second. It then re-derives the lock
        /// state from the mode, and finally raises CanConfirm whether or not the setter has already
        /// done so.
        /// </summary>
        public void Confirm()
        {
            model.SendCommand(new DigitoolDualStringCommand("CHANGEPASS", _password.ValueString));
            model.SendCommand(new DigitoolDualStringCommand("SECURITY", _security.Value.ToString()));
            CanConfirm = false;
            CheckLock((int)_security.Value);
            OnPropertyChanged("CanConfirm");
        }

        /// <summary>
        /// Sends the Password control's value and the current mode without changing any flag.
        /// </summary>
        public void SendPassword()
        {
            model.SendCommand(new DigitoolDualStringCommand("PASSWORD", _password.ValueString));
            model.SendCommand(new DigitoolDualStringCommand("SECURITY", _security.Value.ToString()));
        }

        /// <summary>
        /// Each control point gets a command with default arguments and a default value. Password
        /// changes go to PasswordChanged, security changes go to SecurityModeChanged, and the rest
        /// go to PropertyChangedForwarder.
        /// </summary>
        public ID_DataModel(List<IControlPoint> controls)
        {
            var objModel = IoC.GetInstance(null, "DigitoolsControlsDataModel");
            if (objModel is DigitoolsControlsDataModel)
            {
                model = objModel as DigitoolsControlsDataModel;
            }

            controls.Add(_attemptPassword = new StringControlPoint(new DigitoolDualStringCommand("PASSWORD", ""), PropertyChangedForwarder, ""));
            controls.Add(_name = new StringControlPoint(new DigitoolDualStringCommand("ID", "MYUNIT"), PropertyChangedForwarder, "digitool"));
            controls.Add(_password = new StringControlPoint(new DigitoolDualStringCommand("CHANGEPASS", "1234"), PasswordChanged, "1234"));
            controls.Add(_ip = new StringControlPoint(new DigitoolDualStringCommand("IPADDR", "0.0.0.0"), PropertyChangedForwarder, "0.0.0.0"));
            controls.Add(_subnet = new StringControlPoint(new DigitoolDualStringCommand("SUBNET", "255.255.255.0"), PropertyChangedForwarder, "255.255.255.0"));
            controls.Add(_gateway = new StringControlPoint(new DigitoolDualStringCommand("GATEWAY", "0.0.0.0"), PropertyChangedForwarder, "0.0.0.0"));
            // The formatter shows 0 as "off" and any other value as "on".
            controls.Add(_dhcp = new boolean_ControlPoint(new DigitoolDualStringCommand("DHCP", "1"), PropertyChangedForwarder, 1, 0, 1, x=>x==0?"off":"on"));
            // The five modes use command values 0 to 4, and CheckLock and SecurityModeChanged
            // branch on these numbers.
            controls.Add(_security = new enum_controlPoint(new DigitoolDualStringCommand("SECURITY", "1"), SecurityModeChanged, 
                new System.Collections.ObjectModel.ObservableCollection<enum_element> 
                {
                    new enum_element { command_value= 0, name="Off" },
                    new enum_element { command_value= 1, name="Local Edit Only" },
                    new enum_element { command_value= 2, name="Local Edit, Remote" },
                    new enum_element { command_value= 3, name="Local Edit, Remote, Mute" },
                    new enum_element { command_value= 4, name="Local Edit, Mute" },
                },
                0));
            CanConfirm = false;

            // Only changes to ConnectedtoUnit are acted on, in ConnectedChanged.
            model.PropertyChanged += ConnectedChanged;
        
        }

        // CanConfirm is special...its wrapped with alot of other stuff
        bool _canConfirm;
        /// <summary>
        /// The setter is private, so only this class's own logic can offer Confirm.
        /// </summary>
        public bool CanConfirm { 
            get
            {
                return _canConfirm;
            }
            private set
            {
                var gatedValue = value && model.ConnectedtoUnit;
                if (_canConfirm != gatedValue)
                {
                    _canConfirm = gatedValue;
                    OnPropertyChanged("CanConfirm");
                }
            }
        }

        /// <summary>
        /// Only disconnection is handled: all three flags drop to false. On reconnection they stay
        /// false until a security or password event sets them.
        /// </summary>
        void ConnectedChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "ConnectedtoUnit")
                return;

            if (!(sender as DigitoolsControlsDataModel).ConnectedtoUnit)
            {
                CanEditPassword = false;
                CanConfirm = false;
                Locked = false;
            }           
        }

        /// <summary>
        /// Any edit of the password text offers Confirm, still subject to the connection gate.
        /// </summary>
        void PasswordChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "ValueString")
                return;

            // if we change the password, confirm must light up
            CanConfirm = true;
        }

        /// <summary>
        /// When ShouldNotify is true, mode 0 is sent at once and disables confirming and editing,
        /// while any other mode enables both and waits for Confirm. When it is false, only the lock
        /// state is recomputed. The (int) cast truncates the value.
        /// </summary>
        void SecurityModeChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Value")
                return;

            enum_controlPoint sec = sender as enum_controlPoint;
            if (sec == null)
                return;

            if (sec.ShouldNotify)
            {
                if (sec.Value == 0)
                {
                    // set to off
                    model.SendCommand(new DigitoolDualStringCommand("SECURITY", "0"));
                    CanConfirm = false;
                    CanEditPassword = false;
                }
                else
                {
                    CanConfirm = true;
                    CanEditPassword = true;
                }
            }
                
            else
            {
                CheckLock((int)_security.Value);
            }
        }
    }
}
