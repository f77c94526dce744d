/*
 * Loads an XML dictionary that maps numeric device status and hardware exception register codes to
 * display texts, and answers lookups from it. Load fills three code-to-text maps under a write
 * lock. The description methods read them under a read lock, so a reload never interleaves with a
 * lookup. CheckStatus is a stateless helper that tests flag bits in a raw status register value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.XPath;

namespace VELRENIA.Model
{
    public class DeviceStateParser
    {
        /// <summary>
        /// One lock guards all three maps together.
        /// </summary>
        private readonly ReaderWriterLockSlim _cs = new ReaderWriterLockSlim();
        private readonly Dictionary<int, string> _statusRegisterEvents = new Dictionary<int, string>();
        private readonly Dictionary<int, string> _statusRegisterEventsOnePhase = new Dictionary<int, string>();
        private readonly Dictionary<int, string> _hardwareExcRegisterEvents = new Dictionary<int, string>();

        public bool Load(string fileName)
        {
            try
            {
                // A missing file returns false before the lock is taken, so the previously loaded
                // maps stay unchanged.
                if (!File.Exists(fileName)) return false;

                XPathDocument xpathDoc;
                // DTDs are ignored and no resolver is set, so no external entities or DTD files
                // are fetched while parsing.
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                using (var reader = XmlReader.Create(fileName, settings))
                {
                    xpathDoc = new XPathDocument(reader);
                }
                var xpNav = xpathDoc.CreateNavigator();

                //Загрузка информации для регистра статуса
                var selectedNodes = xpNav.Select(@"DeviceState/StatusRegister/Events/Event");
                try
                {
                    _cs.EnterWriteLock();
                    _statusRegisterEvents.Clear();
                    foreach (XPathNavigator node in selectedNodes)
                    {
                        // Code is parsed as hexadecimal, so "1A" becomes 26. A malformed code
                        // throws, the finally releases the lock, and Load returns false; any
                        // entries added before the failure remain in the maps.
                        var code = Convert.ToInt32(node.GetAttribute("Code", string.Empty), 16);
                        var value = node.GetAttribute("Text", string.Empty);
                        // Indexer assignment means a duplicate code keeps the last text in the
                        // file.
                        _statusRegisterEvents[code] = value;

                        var onePhaseValue = node.GetAttribute("TextOne", string.Empty);
                        // GetAttribute returns an empty string for a missing attribute, so an
                        // event without TextOne reuses Text in the one-phase map.
                        if (String.IsNullOrEmpty(onePhaseValue))
                        {
                            onePhaseValue = value;
                        }
                        _statusRegisterEventsOnePhase[code] = onePhaseValue;

                    }

                    //Загрузка информации для регистра событий
                    selectedNodes = xpNav.Select(@"DeviceState/HardwareExceptionRegister/Events/Event");
                    // Cleared inside the same write lock as the status maps, so readers never see
                    // one register reloaded and the other stale.
                    _hardwareExcRegisterEvents.Clear();
                    foreach (XPathNavigator node in selectedNodes)
                    {
                        var code = Convert.ToInt32(node.GetAttribute("Code", string.Empty), 16);
                        var value = node.GetAttribute("Text", string.Empty);
                        _hardwareExcRegisterEvents[code] = value;
                    }
                }
                finally
                {
                    _cs.ExitWriteLock();
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public string StatusRegisterCodeDescription(int code, bool onePhase = false)
        {
            try
            {
                _cs.EnterReadLock();
                if (!onePhase)
                {
                    // A missing code throws KeyNotFoundException, which the catch turns into a
                    // fallback text with the code in at least four uppercase hex digits; code 26
                    // gives "0x001A".
                    return _statusRegisterEvents[code];
                }
                else
                {
                    return _statusRegisterEventsOnePhase[code];
                }
            }
            catch (Exception)
            {
                return string.Format("Неизвестный код статуса 0x{0:X4}", code);
            }
            finally
            {
                _cs.ExitReadLock();
            }
        }

        public string HardwareExcRegisterCodeDescription(int code)
        {
            try
            {
                _cs.EnterReadLock();
                return _hardwareExcRegisterEvents[code];
            }
            catch (Exception)
            {
                // Unknown hardware exception codes get one fixed fallback text that does not
                // include the code.
                return "Неизвестное событие";
            }
            finally
            {
                _cs.ExitReadLock();
            }
        }

        public static bool CheckStatus(int statusRegister, DeviceStatus checkingStatus)
        {
            // Any shared bit counts as set: with register 0x0006 and a flag of 0x0004 the AND is
            // 4, so the result is true.
            return (statusRegister & ((int)checkingStatus)) != 0;
        }
    }
}
