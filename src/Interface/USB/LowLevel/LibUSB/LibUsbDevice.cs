using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MonoLibUsb;
using MonoLibUsb.Descriptors;
using MonoLibUsb.Profile;

namespace CommunicationLibrary.Communication.Interface.USB.LowLevel.LibUSB
{
    /// <summary>
    /// Třída, zajišťující práci s USB portem přes rozhraní LibUSB.
    /// V Linuxu jsou výrobce a sériové číslo zařízení načítány přes 
    /// souborový systém.
    /// </summary>
    public class LibUsbDevice
    {
        /// <summary>
        /// Časový limit pro přenos dat
        /// </summary>
        private readonly uint _pipeTimeout;

        /// <summary>
        /// Deskriptor pro zařízení s rozhraním LibUSB
        /// </summary>
        private MonoUsbDeviceHandle _deviceHandle;

        /// <summary>
        /// Bulk endpoint IN zařízení.
        /// </summary>
        private byte _bulkInEndpointAddress;

        /// <summary>
        /// Bulk endpoint OUT zařízení.
        /// </summary>
        private byte _bulkOutEndpointAddress;

        /// <summary>
        /// Deskriptor LibUSB session
        /// </summary>
        private static MonoUsbSessionHandle _sessionHandle;

        /// <summary>
        /// Statická session místo předávání všude by mohlo být i singleton v jádru, ale toto je jednodušší
        /// </summary>
        public static MonoUsbSessionHandle Session => _sessionHandle ?? (_sessionHandle = new MonoUsbSessionHandle());

        /// <summary>
        /// Obsluha zařízení dovolující práci se zařízeními tak jak je LibUSB
        /// </summary>
        /// <param name="usBpipeTiomeout">Vlastnost určující dobu čekání při timeoutu USB</param>
        public LibUsbDevice(uint usBpipeTiomeout)
        {
            _pipeTimeout = usBpipeTiomeout;
        }
        /// <summary>
        /// Získání sériového čísla zařízení v disciplíně LibUsb z jména.
        /// </summary>
        /// <param name="name">Jméno zařízení v sytému Linux</param>
        /// <returns>Sériové číslo LibUsb zařízení v OS Linux, nebo výjimka nebylo-li sériové číslo nalezeno</returns>
        public static String LibUsBserialFromName(String name)
        {
            // Drops the first six characters of the name and expects the rest as "bus.address",
            // both decimal; a shorter or differently shaped name throws here instead of reaching
            // the search.
            String[] array = name.Remove(0, 6).Split('.');
            var usbBus = Int32.Parse(array[0]);     //Číslo USB sběrnice
            var adr = Int32.Parse(array[1]);        //Číslo USB adresy

            foreach (var dir in Directory.EnumerateDirectories("/sys/bus/usb/devices"))
            {
                // The bus number is the directory name's text before the first '-'. If TryParse
                // fails, busVal is 0, so such entries can only match a requested bus 0.
                Int32.TryParse(
                    dir.Split('/')[dir.Split('/').Length - 1].Split('-')[0], out
                        var busVal);

                // Directories without a devnum file are skipped, so only entries that carry an
                // address are compared.
                if ((busVal != usbBus) || !File.Exists(dir + "/devnum")) continue;

                // An unreadable devnum leaves devVal at 0 and the entry is skipped unless the
                // requested address is 0.
                Int32.TryParse(File.ReadAllText(dir + "/devnum"), out var devVal);
                if (devVal != adr) continue;

                // Only the first line of the serial file is returned; a device without that file
                // throws from the read rather than falling through to the next entry.
                return File.ReadAllLines(dir + "/serial")[0];
            }

            // Reached when no directory matches both the bus and the address.
            throw new FileNotFoundException();
        }

        /// <summary>
        /// Získání produktového jména zařízení v disciplíně LibUsb z jména.
        /// </summary>
        /// <param name="name">Jméno zařízení v sytému Linux</param>
        /// <returns>Produktové jméno LibUsb zařízení v OS Linux, nebo výjimka nebylo-li jméno nalezeno</returns>
        public static String LibUsBproductNameFromName(String name)
        {
            // Same parsing as the serial lookup: six leading characters are dropped and the rest
            // must be "bus.address".
            String[] array = name.Remove(0, 6).Split('.');
            var usbBus = Int32.Parse(array[0]);     //Číslo USB sběrnice
            var adr = Int32.Parse(array[1]);        //Číslo USB adresy

            foreach (var dir in Directory.EnumerateDirectories("/sys/bus/usb/devices"))
            {
                Int32.TryParse(
                    dir.Split('/')[dir.Split('/').Length - 1].Split('-')[0], out
                        var busVal);

                if ((busVal != usbBus) || !File.Exists(dir + "/devnum")) continue;

                Int32.TryParse(File.ReadAllText(dir + "/devnum"), out Int32 devVal);
                if (devVal != adr) continue;
                // A missing product file throws from this read. An empty file throws on the [0]
                // index, so the null check below does not cover it.
                var nameFromSys = File.ReadAllLines(dir + "/product")[0];

                if (nameFromSys == null)
                {
                    throw new ArgumentNullException(nameof(nameFromSys));
                }

                return nameFromSys;
            }

            throw new FileNotFoundException();
        }

        /// <summary>
        /// Získání produktového jména a sériového čísla zařízení v disciplíně LibUsb z jména.
        /// </summary>
        /// <param name="name">Jméno zařízení v sytému Linux</param>
        /// <param name="productName">Produktové jméno zařízení</param>
        /// <param name="serial">Sériové číslo zařízení</param>
        /// <returns>Produktové jméno a sériové číslo LibUsb zařízení v OS Linux, nebo výjimka nebylo-li zařízení nalezeno</returns>
        public static void LibUsBproductNameSerialNameFromName(String name, out String productName, out String serial)
        {
            // Same parsing rule as the two single-value lookups above.
            String[] array = name.Remove(0, 6).Split('.');
            var usbBus = Int32.Parse(array[0]);     //Číslo USB sběrnice
            var adr = Int32.Parse(array[1]);        //Číslo USB adresy

            foreach (var dir in Directory.EnumerateDirectories("/sys/bus/usb/devices"))
            {
                Int32.TryParse(
                    dir.Split('/')[dir.Split('/').Length - 1].Split('-')[0], out
                        var busVal);

                if ((busVal != usbBus) || !File.Exists(dir + "/devnum")) continue;

                Int32.TryParse(File.ReadAllText(dir + "/devnum"), out var devVal);
                if (devVal != adr) continue;

                // Both files are read before returning, so if either one is missing the method
                // throws and neither out value is produced.
                productName = File.ReadAllLines(dir + "/product")[0];
                serial = File.ReadAllLines(dir + "/serial")[0];
                return;
            }

            throw new FileNotFoundException();
        }

        /// <summary>
        /// Najdi zařízení na seznamu LibUSB zařízní s daným VID/PID.
        /// </summary>
        /// <returns>Seznam cest k zařízením s daným LibUSB VND/PID, nebo null</returns>
        internal String[] FindLibUsBdevices(UInt16 usbVid, UInt16 usbPid)
        {
            // A session that failed to initialise yields null instead of an empty array, so
            // callers must handle both results.
            if (Session.IsInvalid)
            {
                return null;
            }

            MonoUsbProfileList monoUsbProfileList = new MonoUsbProfileList();

            int res = monoUsbProfileList.Refresh(Session);

            if (res < 0)
            {
                monoUsbProfileList.Close();
                return null;
            }

            List<String> listPipeName = new List<String>(monoUsbProfileList.Count);
            foreach (var profile in monoUsbProfileList)
            {
                // The descriptor IDs are signed shorts, so the unsigned arguments are cast before
                // comparing. Values above 0x7FFF still match because the cast keeps the bit
                // pattern.
                if ((profile.DeviceDescriptor.VendorID == (short)usbVid) && (profile.DeviceDescriptor.ProductID == (short)usbPid))
                {
                    listPipeName.Add(profile.MakeDevicePath());
                }
            }

            monoUsbProfileList.Close();
            return listPipeName.ToArray();
        }

        /// <summary>
        /// Metoda pro otevření USB LibUsb zařízení. Otevře daný endpoint.
        /// </summary>
        /// <param name="devicePathName">Cesta k otevíranému LibUSB zařízení</param>
        /// <returns>True, pokud se LibUSB zařízení otevře a úspěšně zjistí endpointy</returns>
        internal bool OpenLibUsbDevice(string devicePathName)
        {
            if (Session.IsInvalid)
            {
                return false;
            }
            MonoUsbProfileList monoUsbProfileList = new MonoUsbProfileList();

            int ret = monoUsbProfileList.Refresh(Session);
            if (ret < 0)
            {
                monoUsbProfileList.Close();
                return false;
            }

            // The first profile whose path equals the requested one is handled, and every branch
            // inside leaves the loop.
            foreach (var device in monoUsbProfileList.Where(profile => profile.MakeDevicePath().Equals(devicePathName)))
            {
                // A handle from an earlier open is closed and invalidated before it is
                // overwritten, so reopening does not keep the old device handle.
                if (_deviceHandle?.IsInvalid == false)
                {
                    if (_deviceHandle?.IsClosed == false)
                    {
                        _deviceHandle?.Close();
                    }

                    _deviceHandle?.SetHandleAsInvalid();
                }
                _deviceHandle = device.OpenDeviceHandle();
                if (_deviceHandle.IsInvalid)
                {
                    monoUsbProfileList.Close();
                    return false;
                }
                if (_deviceHandle?.IsInvalid ?? true)
                {
                    break;
                }

                // Zero means "not found yet". The searches below rely on this, because a real IN
                // address always has bit 7 set and an OUT endpoint is never address zero.
                _bulkInEndpointAddress = 0;
                _bulkOutEndpointAddress = 0;
                for (Byte cfgVal = 0; cfgVal < device.DeviceDescriptor.ConfigurationCount; cfgVal++)
                {
                    // Configurations whose descriptor cannot be read are skipped and do not end
                    // the search.
                    if (MonoUsbApi.GetConfigDescriptor(device.ProfileHandle, cfgVal, out MonoUsbConfigHandle configHandle) < 0 ||
                        configHandle.IsInvalid) continue;
                    foreach (var descriptorEndpoint in new MonoUsbConfigDescriptor(configHandle).InterfaceList
                        .SelectMany(usbInterface => usbInterface.AltInterfaceList,
                            (usbInterface, usbAltInterface) => new { usbInterface, usbAltInterface })
                        .SelectMany(e => e.usbAltInterface.EndpointList, (e, endpoint) => endpoint))
                    {
                        // Bits 0-1 of bmAttributes equal to 2 mean a bulk transfer type; bit 7 of
                        // the address set means IN. Only the first such endpoint across all
                        // configurations and alternate settings is kept.
                        if (_bulkInEndpointAddress == 0 && (((descriptorEndpoint.bmAttributes) & 0x3) == 0x2) &&
                            ((descriptorEndpoint.bEndpointAddress & 0x80) == 0x80))
                        {
                            _bulkInEndpointAddress = descriptorEndpoint.bEndpointAddress;
                        }
                        // Same bulk test with bit 7 clear, which means OUT.
                        if (_bulkOutEndpointAddress == 0 && (((descriptorEndpoint.bmAttributes) & 0x3) == 0x2) &&
                            ((descriptorEndpoint.bEndpointAddress & 0x80) == 0x00))
                        {
                            _bulkOutEndpointAddress = descriptorEndpoint.bEndpointAddress;
                        }
                    }
                    configHandle.Close();
                }
                monoUsbProfileList.Close();
                // The open succeeds only when both directions were found; otherwise the new handle
                // is closed.
                if ((_bulkOutEndpointAddress != 0) && (_bulkInEndpointAddress != 0))
                {
                    return true;
                }
                _deviceHandle.Close();

                return false;
            }
            monoUsbProfileList.Close();
            return false;
        }

        /// <summary>
        /// Zápis pomocí bulktransferu do LibUSB zařízení
        /// </summary>
        /// <param name="lenght">Délka předávání</param>
        /// <param name="dataBuffer">Vstupní buffer</param>
        /// <param name="bytesWritten">Počet skutečně zapsaných bajtů</param>
        /// <param name="success">Potvrzení, že přenos proběhl bez chyby a data byla zaslána přesně v dané velikosti</param>
        internal void LibUsbSendDataViaBulkTransfer(Int32 lenght, byte[] dataBuffer, out UInt32 bytesWritten, out Boolean success)
        {
            if (lenght <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(lenght));
            }

            Int32 result = MonoUsbApi.BulkTransfer(_deviceHandle, _bulkOutEndpointAddress, dataBuffer, lenght, out Int32 bytesActuallyTransferred,
                (Int32)_pipeTimeout);
            // The transferred count is reported even when the transfer failed or timed out, so a
            // caller may see a partial write.
            bytesWritten = (UInt32)bytesActuallyTransferred;
            // Success requires both a zero status and the full length written; a short write
            // counts as failure.
            success = (result == 0) && (bytesActuallyTransferred == lenght);
        }

        /// <summary>
        /// Čtení pomocí bulk transferu z LibUSB zařízení (volá se Endpoint IN)
        /// </summary>
        /// <param name="lenght">Lenght bude upraven</param>
        /// <param name="dataBuffer"></param>
        /// <param name="bytesRead"> </param>
        /// <param name="success">Potvrzení, že přenos proběhl bez chyby</param>
        internal void LibUsbReceiveDataViaBulkTransfer(Int32 lenght, ref Byte[] dataBuffer, out UInt32 bytesRead, out Boolean success)
        {
            if (lenght <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(lenght));
            }
            Int32 result = MonoUsbApi.BulkTransfer(_deviceHandle, _bulkInEndpointAddress, dataBuffer, lenght, out Int32 bytesActuallyTransferred,
                (Int32)_pipeTimeout);

            bytesRead = (UInt32)bytesActuallyTransferred;
            // Unlike sending, a short read still counts as success, so callers must check
            // bytesRead.
            success = (result == 0);
        }

        /// <summary>
        /// Metoda uzavírající LibUSB zařízení
        /// </summary>
        internal void CloseLibUsbDeviceHandle()
        {
            _deviceHandle.Close();
        }
    }
}
