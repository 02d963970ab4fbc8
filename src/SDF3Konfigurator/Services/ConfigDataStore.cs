/*
 * Defines the settings catalogue for a device profile and moves it between memory and a database
 * through `Globals.dbConnection`. The constructor builds `configDefinition`, an ordered list of
 * default `ConfigItem` records, and tags each one with integer category and type codes taken from
 * two enums. `InitProfileConfig` inserts that whole list for a new profile.
 * `CheckUpdateProfileConfig` compares a profile's stored rows with the list by position and
 * inserts the definitions that are missing. `UpdateItemAsync` writes one value to the database and
 * to the in-memory list, so `configDefinition` serves as both the default template and a cache of
 * values written through this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SDF3Konfigurator.Services
{
    /// <summary>
    /// Implements `IDataStore&lt;ConfigItem&gt;` over a single list field that every method reads
    /// or mutates. The database calls go through the static `Globals.dbConnection`, and
    /// `UpdateItemAsync` also reads `Globals.profile`.
    /// </summary>
    public class ConfigDataStore : IDataStore<Models.ConfigItem>
    {
        /// <summary>
        /// No member has an explicit value, so each code is its position in the list, counting from
        /// `INTERFACE` = 0. The constructor stores these codes as plain ints. Inserting a member
        /// anywhere but the end shifts every later number and no longer matches codes already
        /// stored in the database.
        /// </summary>
        public enum ConfigType
        {
            /// <summary>
            /// The Ethernet settings, in the same order as the first block of the constructor's
            /// list.
            /// </summary>
            INTERFACE,                  DHCP,                               ADDRESS,                            NETMASK,                            GATEWAY,                            DNS1,                               DNS2,           DNS3,           ACTIVE,
            /// <summary>
            /// The wireless counterparts of the Ethernet block, prefixed with W, plus the SSID,
            /// passphrase and hidden flag.
            /// </summary>
            WIFACE,                     WSSID,                              WPASS,                              WDHCP,                              WADDRESS,                           WNETMASK,                           WGATEWAY,       WDNS1,          WDNS2,          WDNS3,          WACTIVE,
            PPPUSER,                    PPPPASSWORD,                        SIMPIN,                             DIALUPNUMBER,                       APN,                                COM5,                               ACTIVE3G,        
            /// <summary>
            /// General coin-detector switches plus the impulse detector's own `Active` flag, each
            /// added once in the initial list.
            /// </summary>
            CD_Active,                  CD_CoinTimeout,            CDI_Active,

            /// <summary>
            /// Each pin has exactly seven members in a fixed order. The impulse loop in the
            /// constructor adds seven items per pin by incrementing one counter, so the Nth item of
            /// pin p gets code `CDIP0_Active` + 7·p + N. Adding or reordering a member in these
            /// rows would misalign every following pin.
            /// </summary>
            CDIP0_Active,               CDIP0_CoinType,                     CDIP0_FaceValue,                    CDIP0_minimalZeroTime,              CDIP0_minimalOneLen,                CDIP0_maxZeroDisruptionTime,        CDIP0_maxOneDisruptionTime,
            CDIP1_Active,               CDIP1_CoinType,                     CDIP1_FaceValue,                    CDIP1_minimalZeroTime,              CDIP1_minimalOneLen,                CDIP1_maxZeroDisruptionTime,        CDIP1_maxOneDisruptionTime,
            CDIP2_Active,               CDIP2_CoinType,                     CDIP2_FaceValue,                    CDIP2_minimalZeroTime,              CDIP2_minimalOneLen,                CDIP2_maxZeroDisruptionTime,        CDIP2_maxOneDisruptionTime,
            CDIP3_Active,               CDIP3_CoinType,                     CDIP3_FaceValue,                    CDIP3_minimalZeroTime,              CDIP3_minimalOneLen,                CDIP3_maxZeroDisruptionTime,        CDIP3_maxOneDisruptionTime,
            CDIP4_Active,               CDIP4_CoinType,                     CDIP4_FaceValue,                    CDIP4_minimalZeroTime,              CDIP4_minimalOneLen,                CDIP4_maxZeroDisruptionTime,        CDIP4_maxOneDisruptionTime,
            CDIP5_Active,               CDIP5_CoinType,                     CDIP5_FaceValue,                    CDIP5_minimalZeroTime,              CDIP5_minimalOneLen,                CDIP5_maxZeroDisruptionTime,        CDIP5_maxOneDisruptionTime,                 
            /// <summary>
            /// The second-port pin uses the same seven-field layout, but the constructor adds its
            /// items one by one with named codes, not in a loop.
            /// </summary>
            CDIP0P1_Active,             CDIP0P1_CoinType,                   CDIP0P1_FaceValue,                  CDIP0P1_minimalZeroTime,            CDIP0P1_minimalOneLen,              CDIP0P1_maxZeroDisruptionTime,      CDIP0P1_maxOneDisruptionTime, 

            /// <summary>
            /// Active and DeviceID alternate for the three devices. The ccTalk device loop relies
            /// on this pairing to give device i the codes `CD_ccT0_Active` + 2·i and + 2·i + 1.
            /// </summary>
            CD_ccT0_Active,             CD_ccT0_DeviceID,                   CD_ccT1_Active,                     CD_ccT1_DeviceID,                   CD_ccT2_Active,                     CD_ccT2_DeviceID,
            /// <summary>
            /// Each device has 16 entries with three members each (Active, CoinType, FaceValue).
            /// That makes 48 members per device and 144 in all, walked by one counter in the nested
            /// ccTalk loop.
            /// </summary>
            CD_ccT0_0_Active,           CD_ccT0_0_CoinType,                 CD_ccT0_0_FaceValue,                CD_ccT0_1_Active,                   CD_ccT0_1_CoinType,                 CD_ccT0_1_FaceValue,                CD_ccT0_2_Active,               CD_ccT0_2_CoinType,                 CD_ccT0_2_FaceValue,
            CD_ccT0_3_Active,           CD_ccT0_3_CoinType,                 CD_ccT0_3_FaceValue,                CD_ccT0_4_Active,                   CD_ccT0_4_CoinType,                 CD_ccT0_4_FaceValue,                CD_ccT0_5_Active,               CD_ccT0_5_CoinType,                 CD_ccT0_5_FaceValue,
            CD_ccT0_6_Active,           CD_ccT0_6_CoinType,                 CD_ccT0_6_FaceValue,                CD_ccT0_7_Active,                   CD_ccT0_7_CoinType,                 CD_ccT0_7_FaceValue,                CD_ccT0_8_Active,               CD_ccT0_8_CoinType,                 CD_ccT0_8_FaceValue,
            CD_ccT0_9_Active,           CD_ccT0_9_CoinType,                 CD_ccT0_9_FaceValue,                CD_ccT0_10_Active,                  CD_ccT0_10_CoinType,                CD_ccT0_10_FaceValue,                CD_ccT0_11_Active,              CD_ccT0_11_CoinType,                CD_ccT0_11_FaceValue,
            CD_ccT0_12_Active,          CD_ccT0_12_CoinType,                CD_ccT0_12_FaceValue,               CD_ccT0_13_Active,                  CD_ccT0_13_CoinType,                CD_ccT0_13_FaceValue,               CD_ccT0_14_Active,              CD_ccT0_14_CoinType,                CD_ccT0_14_FaceValue, 
            CD_ccT0_15_Active,          CD_ccT0_15_CoinType,                CD_ccT0_15_FaceValue,              
            /// <summary>
            /// Device 1 follows directly after device 0's last FaceValue. The nested loop never
            /// resets its type counter between devices, so that contiguity is required.
            /// </summary>
            CD_ccT1_0_Active,           CD_ccT1_0_CoinType,                 CD_ccT1_0_FaceValue,                CD_ccT1_1_Active,                   CD_ccT1_1_CoinType,                 CD_ccT1_1_FaceValue,                CD_ccT1_2_Active,               CD_ccT1_2_CoinType,                 CD_ccT1_2_FaceValue,
            CD_ccT1_3_Active,           CD_ccT1_3_CoinType,                 CD_ccT1_3_FaceValue,                CD_ccT1_4_Active,                   CD_ccT1_4_CoinType,                 CD_ccT1_4_FaceValue,                CD_ccT1_5_Active,               CD_ccT1_5_CoinType,                 CD_ccT1_5_FaceValue,
            CD_ccT1_6_Active,           CD_ccT1_6_CoinType,                 CD_ccT1_6_FaceValue,                CD_ccT1_7_Active,                   CD_ccT1_7_CoinType,                 CD_ccT1_7_FaceValue,                CD_ccT1_8_Active,               CD_ccT1_8_CoinType,                 CD_ccT1_8_FaceValue,
            CD_ccT1_9_Active,           CD_ccT1_9_CoinType,                 CD_ccT1_9_FaceValue,                CD_ccT1_10_Active,                  CD_ccT1_10_CoinType,                CD_ccT1_10_FaceValue,                CD_ccT1_11_Active,              CD_ccT1_11_CoinType,                CD_ccT1_11_FaceValue,
            CD_ccT1_12_Active,          CD_ccT1_12_CoinType,                CD_ccT1_12_FaceValue,               CD_ccT1_13_Active,                  CD_ccT1_13_CoinType,                CD_ccT1_13_FaceValue,               CD_ccT1_14_Active,              CD_ccT1_14_CoinType,                CD_ccT1_14_FaceValue,
            CD_ccT1_15_Active,          CD_ccT1_15_CoinType,                CD_ccT1_15_FaceValue,               
            CD_ccT2_0_Active,           CD_ccT2_0_CoinType,                 CD_ccT2_0_FaceValue,                CD_ccT2_1_Active,                   CD_ccT2_1_CoinType,                 CD_ccT2_1_FaceValue,                CD_ccT2_2_Active,               CD_ccT2_2_CoinType,                 CD_ccT2_2_FaceValue,
            CD_ccT2_3_Active,           CD_ccT2_3_CoinType,                 CD_ccT2_3_FaceValue,                CD_ccT2_4_Active,                   CD_ccT2_4_CoinType,                 CD_ccT2_4_FaceValue,                CD_ccT2_5_Active,               CD_ccT2_5_CoinType,                 CD_ccT2_5_FaceValue,
            CD_ccT2_6_Active,           CD_ccT2_6_CoinType,                 CD_ccT2_6_FaceValue,                CD_ccT2_7_Active,                   CD_ccT2_7_CoinType,                 CD_ccT2_7_FaceValue,                CD_ccT2_8_Active,               CD_ccT2_8_CoinType,                 CD_ccT2_8_FaceValue,
            CD_ccT2_9_Active,           CD_ccT2_9_CoinType,                 CD_ccT2_9_FaceValue,                CD_ccT2_10_Active,                  CD_ccT2_10_CoinType,                CD_ccT2_10_FaceValue,                CD_ccT2_11_Active,              CD_ccT2_11_CoinType,                CD_ccT2_11_FaceValue,
            CD_ccT2_12_Active,          CD_ccT2_12_CoinType,                CD_ccT2_12_FaceValue,               CD_ccT2_13_Active,                  CD_ccT2_13_CoinType,                CD_ccT2_13_FaceValue,               CD_ccT2_14_Active,              CD_ccT2_14_CoinType,                CD_ccT2_14_FaceValue,
            CD_ccT2_15_Active,          CD_ccT2_15_CoinType,                CD_ccT2_15_FaceValue,
 
            
            /// <summary>
            /// Four devices are enumerated here, but the MDB device loop runs for i = 0..2, so the
            /// `CD_MDB3` members are given no item. The per-entry loop resets its counter to
            /// `CD_MDB0_0_Active` explicitly, so these three members do not shift it.
            /// </summary>
            CD_MDB0_Active,             CD_MDB0_DeviceID,                   CD_MDB0_MonetaryFormat32bit,        CD_MDB1_Active,                     CD_MDB1_DeviceID,                   CD_MDB1_MonetaryFormat32bit,        CD_MDB2_Active,                 CD_MDB2_DeviceID,                   CD_MDB2_MonetaryFormat32bit,
            CD_MDB3_Active,             CD_MDB3_DeviceID,                   CD_MDB3_MonetaryFormat32bit,
            /// <summary>
            /// The MDB entry block follows the same 3 × 16 × 3 layout as the ccTalk entries, so the
            /// nested MDB loop can assign its codes from one incrementing counter.
            /// </summary>
            CD_MDB0_0_Active,           CD_MDB0_0_CoinType,                 CD_MDB0_0_FaceValue,                CD_MDB0_1_Active,                   CD_MDB0_1_CoinType,                 CD_MDB0_1_FaceValue,                CD_MDB0_2_Active,               CD_MDB0_2_CoinType,                 CD_MDB0_2_FaceValue,
            CD_MDB0_3_Active,           CD_MDB0_3_CoinType,                 CD_MDB0_3_FaceValue,                CD_MDB0_4_Active,                   CD_MDB0_4_CoinType,                 CD_MDB0_4_FaceValue,                CD_MDB0_5_Active,               CD_MDB0_5_CoinType,                 CD_MDB0_5_FaceValue,
            CD_MDB0_6_Active,           CD_MDB0_6_CoinType,                 CD_MDB0_6_FaceValue,                CD_MDB0_7_Active,                   CD_MDB0_7_CoinType,                 CD_MDB0_7_FaceValue,                CD_MDB0_8_Active,               CD_MDB0_8_CoinType,                 CD_MDB0_8_FaceValue,
            CD_MDB0_9_Active,           CD_MDB0_9_CoinType,                 CD_MDB0_9_FaceValue,                CD_MDB0_10_Active,                  CD_MDB0_10_CoinType,                CD_MDB0_10_FaceValue,               CD_MDB0_11_Active,              CD_MDB0_11_CoinType,                CD_MDB0_11_FaceValue,
            CD_MDB0_12_Active,          CD_MDB0_12_CoinType,                CD_MDB0_12_FaceValue,               CD_MDB0_13_Active,                  CD_MDB0_13_CoinType,                CD_MDB0_13_FaceValue,               CD_MDB0_14_Active,              CD_MDB0_14_CoinType,                CD_MDB0_14_FaceValue,
            CD_MDB0_15_Active,          CD_MDB0_15_CoinType,                CD_MDB0_15_FaceValue,
            CD_MDB1_0_Active,           CD_MDB1_0_CoinType,                 CD_MDB1_0_FaceValue,                CD_MDB1_1_Active,                   CD_MDB1_1_CoinType,                 CD_MDB1_1_FaceValue,                CD_MDB1_2_Active,               CD_MDB1_2_CoinType,                 CD_MDB1_2_FaceValue,
            CD_MDB1_3_Active,           CD_MDB1_3_CoinType,                 CD_MDB1_3_FaceValue,                CD_MDB1_4_Active,                   CD_MDB1_4_CoinType,                 CD_MDB1_4_FaceValue,                CD_MDB1_5_Active,               CD_MDB1_5_CoinType,                 CD_MDB1_5_FaceValue,
            CD_MDB1_6_Active,           CD_MDB1_6_CoinType,                 CD_MDB1_6_FaceValue,                CD_MDB1_7_Active,                   CD_MDB1_7_CoinType,                 CD_MDB1_7_FaceValue,                CD_MDB1_8_Active,               CD_MDB1_8_CoinType,                 CD_MDB1_8_FaceValue,
            CD_MDB1_9_Active,           CD_MDB1_9_CoinType,                 CD_MDB1_9_FaceValue,                CD_MDB1_10_Active,                  CD_MDB1_10_CoinType,                CD_MDB1_10_FaceValue,               CD_MDB1_11_Active,              CD_MDB1_11_CoinType,                CD_MDB1_11_FaceValue,
            CD_MDB1_12_Active,          CD_MDB1_12_CoinType,                CD_MDB1_12_FaceValue,               CD_MDB1_13_Active,                  CD_MDB1_13_CoinType,                CD_MDB1_13_FaceValue,               CD_MDB1_14_Active,              CD_MDB1_14_CoinType,                CD_MDB1_14_FaceValue,
            CD_MDB1_15_Active,          CD_MDB1_15_CoinType,                CD_MDB1_15_FaceValue,
            CD_MDB2_0_Active,           CD_MDB2_0_CoinType,                 CD_MDB2_0_FaceValue,                CD_MDB2_1_Active,                   CD_MDB2_1_CoinType,                 CD_MDB2_1_FaceValue,                CD_MDB2_2_Active,               CD_MDB2_2_CoinType,                 CD_MDB2_2_FaceValue,
            CD_MDB2_3_Active,           CD_MDB2_3_CoinType,                 CD_MDB2_3_FaceValue,                CD_MDB2_4_Active,                   CD_MDB2_4_CoinType,                 CD_MDB2_4_FaceValue,                CD_MDB2_5_Active,               CD_MDB2_5_CoinType,                 CD_MDB2_5_FaceValue,
            CD_MDB2_6_Active,           CD_MDB2_6_CoinType,                 CD_MDB2_6_FaceValue,                CD_MDB2_7_Active,                   CD_MDB2_7_CoinType,                 CD_MDB2_7_FaceValue,                CD_MDB2_8_Active,               CD_MDB2_8_CoinType,                 CD_MDB2_8_FaceValue,
            CD_MDB2_9_Active,           CD_MDB2_9_CoinType,                 CD_MDB2_9_FaceValue,                CD_MDB2_10_Active,                  CD_MDB2_10_CoinType,                CD_MDB2_10_FaceValue,               CD_MDB2_11_Active,              CD_MDB2_11_CoinType,                CD_MDB2_11_FaceValue,
            CD_MDB2_12_Active,          CD_MDB2_12_CoinType,                CD_MDB2_12_FaceValue,               CD_MDB2_13_Active,                  CD_MDB2_13_CoinType,                CD_MDB2_13_FaceValue,               CD_MDB2_14_Active,              CD_MDB2_14_CoinType,                CD_MDB2_14_FaceValue,
            CD_MDB2_15_Active,          CD_MDB2_15_CoinType,                CD_MDB2_15_FaceValue,
            /// <summary>
            /// Fiscal, communication and proxy settings, each added one by one with its named code,
            /// so their relative order here does not matter to any loop.
            /// </summary>
            PRODUCT_NAME,               CASH_REGISTER_NUMBER,               TAX_RATE_TO_FISCAL,                 INTERNET_IFACE,                     NETWORK_MONITOR,                    REFRESH_TIME,                       PING_ENABLE,                    PING_ADDRESS,
            PROXY_ACTIVE,               PROXY_URL,                          PROXY_PORT,                         PROXY_OPTIONS,                      PROXY_USER,                         PROXY_PASS,
            /// <summary>
            /// The second-port impulse fields and the hex forms of the WLAN SSID and passphrase sit
            /// at the end because they came after the earlier blocks. Their codes are therefore
            /// higher than every earlier member.
            /// </summary>
            VST_PC2_ENABLE,             CUSTOM_TIMESRV1,                    CUSTOM_TIMESRV2,                    CDIP0P2_Active,                     CDIP0P2_CoinType,                   CDIP0P2_FaceValue,                  CDIP0P2_impulseLength,          CDIP0P2_impulseTolerance,           WSSID_HEX,                          WPASS_HEX,
            /// <summary>
            /// This member is still used for one definition, added under the `CD_IMPULSE_PIN0`
            /// category in the constructor.
            /// </summary>
            CDIP1_PulsePolarity_deprecated,
            /// <summary>
            /// K1 to K6 are six contiguous members that the detection-method loop assigns to pins 0
            /// to 5. The single `CDIP1_DetectionMethod` member is given to the second-port pin, not
            /// to pin 1.
            /// </summary>
            CDIP0P1_PulsePolarity,      CDIP0K1_DetectionMethod,            CDIP0K2_DetectionMethod,            CDIP0K3_DetectionMethod,            CDIP0K4_DetectionMethod,            CDIP0K5_DetectionMethod,            CDIP0K6_DetectionMethod,        CDIP1_DetectionMethod,              WHIDDEN,                            MQTT_ENABLED,
            /// <summary>
            /// `CD_B0_1_Active` to `CD_B0_6_Active` must stay contiguous, because the binary-port
            /// loop adds one to the code per port.
            /// </summary>
            CDIP6_CardPayment,          CD_B0_1_Active,                     CD_B0_2_Active,                     CD_B0_3_Active,                     CD_B0_4_Active,                     CD_B0_5_Active,                     CD_B0_6_Active, 
            /// <summary>
            /// The 32 slot members run 1 to 32 and are walked by one counter. The item names built
            /// for them count from 0 instead.
            /// </summary>
            CD_BIN_Slot_Value1,         CD_BIN_Slot_Value2,                 CD_BIN_Slot_Value3,                 CD_BIN_Slot_Value4,                 CD_BIN_Slot_Value5,                 CD_BIN_Slot_Value6,                 CD_BIN_Slot_Value7,             CD_BIN_Slot_Value8,     
            CD_BIN_Slot_Value9,         CD_BIN_Slot_Value10,                CD_BIN_Slot_Value11,                CD_BIN_Slot_Value12,                CD_BIN_Slot_Value13,                CD_BIN_Slot_Value14,                CD_BIN_Slot_Value15,            CD_BIN_Slot_Value16,     
            CD_BIN_Slot_Value17,        CD_BIN_Slot_Value18,                CD_BIN_Slot_Value19,                CD_BIN_Slot_Value20,                CD_BIN_Slot_Value21,                CD_BIN_Slot_Value22,                CD_BIN_Slot_Value23,            CD_BIN_Slot_Value24,     
            CD_BIN_Slot_Value25,        CD_BIN_Slot_Value26,                CD_BIN_Slot_Value27,                CD_BIN_Slot_Value28,                CD_BIN_Slot_Value29,                CD_BIN_Slot_Value30,                CD_BIN_Slot_Value31,            CD_BIN_Slot_Value32,

            /// <summary>
            /// These six members are the last block consumed by a loop, mapping pins 0 to 5 in
            /// order. `Aquarama_RS232_Active` is added by its name.
            /// </summary>
            CDIP0_PulsePolarity,        CDIP1_PulsePolarity,                CDIP2_PulsePolarity,                CDIP3_PulsePolarity,                CDIP4_PulsePolarity,                CDIP5_PulsePolarity, Aquarama_RS232_Active
        }

        /// <summary>
        /// Category codes group the items. Like `ConfigType`, they are positional ints, and
        /// `CheckUpdateProfileConfig` compares the stored category of each row. Inserting a member
        /// mid-list changes the code of every later category, and stored rows stop matching.
        /// </summary>
        public enum ConfigCategory
        {
            ETHERNET,
            WLAN,
            MODEM,
            /// <summary>
            /// `CD_IMPULSE_PIN0` to `CD_IMPULSE_PIN5` must stay consecutive. Three separate
            /// constructor loops start at `CD_IMPULSE_PIN0` and add one per pin.
            /// </summary>
            COINS_DETECTOR,                             CD_IMPULSE,                     CD_IMPULSE_PIN0,                CD_IMPULSE_PIN1,                CD_IMPULSE_PIN2,                CD_IMPULSE_PIN3,                        CD_IMPULSE_PIN4,                CD_IMPULSE_PIN5,            CD_IMPULSE_PIN0Port1,
            /// <summary>
            /// Each of the three ccTalk device categories holds that device's Active and DeviceID
            /// items.
            /// </summary>
            CD_ccTalk_0,                                CD_ccTalk_1,                    CD_ccTalk_2,
            /// <summary>
            /// There are 48 consecutive per-entry categories, 16 per device. The nested loop gives
            /// entry j of device i the category `CD_ccTalk_0_PIN0` + 16·i + j.
            /// </summary>
            CD_ccTalk_0_PIN0,                           CD_ccTalk_0_PIN1,               CD_ccTalk_0_PIN2,               CD_ccTalk_0_PIN3,               CD_ccTalk_0_PIN4,               CD_ccTalk_0_PIN5,                       CD_ccTalk_0_PIN6,               CD_ccTalk_0_PIN7,              
            CD_ccTalk_0_PIN8,                           CD_ccTalk_0_PIN9,               CD_ccTalk_0_PIN10,              CD_ccTalk_0_PIN11,              CD_ccTalk_0_PIN12,              CD_ccTalk_0_PIN13,                      CD_ccTalk_0_PIN14,              CD_ccTalk_0_PIN15,
            CD_ccTalk_1_PIN0,                           CD_ccTalk_1_PIN1,               CD_ccTalk_1_PIN2,               CD_ccTalk_1_PIN3,               CD_ccTalk_1_PIN4,               CD_ccTalk_1_PIN5,                       CD_ccTalk_1_PIN6,               CD_ccTalk_1_PIN7,              
            CD_ccTalk_1_PIN8,                           CD_ccTalk_1_PIN9,               CD_ccTalk_1_PIN10,              CD_ccTalk_1_PIN11,              CD_ccTalk_1_PIN12,              CD_ccTalk_1_PIN13,                      CD_ccTalk_1_PIN14,              CD_ccTalk_1_PIN15,
            CD_ccTalk_2_PIN0,                           CD_ccTalk_2_PIN1,               CD_ccTalk_2_PIN2,               CD_ccTalk_2_PIN3,               CD_ccTalk_2_PIN4,               CD_ccTalk_2_PIN5,                       CD_ccTalk_2_PIN6,               CD_ccTalk_2_PIN7,              
            CD_ccTalk_2_PIN8,                           CD_ccTalk_2_PIN9,               CD_ccTalk_2_PIN10,              CD_ccTalk_2_PIN11,              CD_ccTalk_2_PIN12,              CD_ccTalk_2_PIN13,                      CD_ccTalk_2_PIN14,              CD_ccTalk_2_PIN15,
            
                                                        
            /// <summary>
            /// The MDB device and per-entry categories mirror the ccTalk layout with three devices
            /// and 16 entries each.
            /// </summary>
            CD_MDB_0,                                   CD_MDB_1,                       CD_MDB_2,
            CD_MDB_0_PIN0,                              CD_MDB_0_PIN1,                  CD_MDB_0_PIN2,                  CD_MDB_0_PIN3,                  CD_MDB_0_PIN4,                  CD_MDB_0_PIN5,                          CD_MDB_0_PIN6,                  CD_MDB_0_PIN7,                 
            CD_MDB_0_PIN8,                              CD_MDB_0_PIN9,                  CD_MDB_0_PIN10,                 CD_MDB_0_PIN11,                 CD_MDB_0_PIN12,                 CD_MDB_0_PIN13,                         CD_MDB_0_PIN14,                 CD_MDB_0_PIN15,  
            CD_MDB_1_PIN0,                              CD_MDB_1_PIN1,                  CD_MDB_1_PIN2,                  CD_MDB_1_PIN3,                  CD_MDB_1_PIN4,                  CD_MDB_1_PIN5,                          CD_MDB_1_PIN6,                  CD_MDB_1_PIN7,                 
            CD_MDB_1_PIN8,                              CD_MDB_1_PIN9,                  CD_MDB_1_PIN10,                 CD_MDB_1_PIN11,                 CD_MDB_1_PIN12,                 CD_MDB_1_PIN13,                         CD_MDB_1_PIN14,                 CD_MDB_1_PIN15,
            CD_MDB_2_PIN0,                              CD_MDB_2_PIN1,                  CD_MDB_2_PIN2,                  CD_MDB_2_PIN3,                  CD_MDB_2_PIN4,                  CD_MDB_2_PIN5,                          CD_MDB_2_PIN6,                  CD_MDB_2_PIN7,                 
            CD_MDB_2_PIN8,                              CD_MDB_2_PIN9,                  CD_MDB_2_PIN10,                 CD_MDB_2_PIN11,                 CD_MDB_2_PIN12,                 CD_MDB_2_PIN13,                         CD_MDB_2_PIN14,                 CD_MDB_2_PIN15,
            /// <summary>
            /// `CD_B_2_PIN1` to `CD_B_2_PIN6`, which continue onto the next line, must stay
            /// consecutive for the binary-port loop. `CD_IMPULSE_PIN0Port2` is used only by the
            /// explicit second-port block.
            /// </summary>
            FISCAL_OPTIONS,                             COMMUNITATION_OPTIONS,          PROXY_OPTIONS,                  CD_IMPULSE_PIN0Port2,           CD_BINARY,                      CD_B_2_PIN1,                            CD_B_2_PIN2,                    CD_B_2_PIN3,                    CD_B_2_PIN4,
            CD_B_2_PIN5,                                CD_B_2_PIN6,                    CD_BIN_SLOT,                    AQUARAMA
        }

        /// <summary>
        /// This is the ordered list of every setting with its default value, built once per
        /// instance. The same `ConfigItem` objects are reused as insert payloads for each profile
        /// and are updated by `UpdateItemAsync`. Because the database rows are compared with it by
        /// position, the list's order forms part of its contract.
        /// </summary>
        private List<Models.ConfigItem> configDefinition;
        /// <summary>
        /// Builds the definitions in a fixed order: a literal list first, then blocks appended
        /// later. The order of the `Add` calls, not the order of enum members, determines each
        /// item's position. New settings should be appended after the last block, so that positions
        /// already stored for existing profiles stay aligned.
        /// </summary>
        public ConfigDataStore()
        {

            // Every item carries a category code, a type code, the key `name` used for database
            // lookups, a default `value1` and a `title`. Only `value1` is changed later, by
            // `UpdateItemAsync`.
            configDefinition = new List<Models.ConfigItem>() {
                new Models.ConfigItem() { category = (int)ConfigCategory.ETHERNET, type = (int)ConfigType.INTERFACE, name = "iface", value1 = "eth0", title = "Interfejs"},
                new Models.ConfigItem() { category = (int)ConfigCategory.ETHERNET, type = (int)ConfigType.DHCP, name = "dhcp", value1 = "yes", title = "DHCP"},
                new Models.ConfigItem() { category = (int)ConfigCategory.ETHERNET, type = (int)ConfigType.ADDRESS, name = "address", value1 = "192.168.1.10", title = "Adres sieci"},
                new Models.ConfigItem() { category = (int)ConfigCategory.ETHERNET, type = (int)ConfigType.NETMASK, name = "netmask", value1 = "255.255.255.0", title = "Maska sieci"},
                new Models.ConfigItem() { category = (int)ConfigCategory.ETHERNET, type = (int)ConfigType.GATEWAY, name = "gateway", value1 = "192.168.1.254", title = "Adres bramy sieci"},
                new Models.ConfigItem() { category = (int)ConfigCategory.ETHERNET, type = (int)ConfigType.DNS1, name = "dns1", value1 = "1.1.1.1", title = "Pierwszy DNS"},
                new Models.ConfigItem() { category = (int)ConfigCategory.ETHERNET, type = (int)ConfigType.DNS2, name = "dns2", value1 = "8.8.8.8", title = "Drugi DNS"},
                new Models.ConfigItem() { category = (int)ConfigCategory.ETHERNET, type = (int)ConfigType.DNS3, name = "dns3", value1 = "203.0.113.23" , title = "Trzeci DNS"},
                new Models.ConfigItem() { category = (int)ConfigCategory.ETHERNET, type = (int)ConfigType.ACTIVE, name = "active", value1 = "yes", title = "Aktywny"},
                
                new Models.ConfigItem() { category = (int)ConfigCategory.WLAN, type = (int)ConfigType.WIFACE, name = "wiface", value1 = "wlan0" , title = "Interfejs"},
                new Models.ConfigItem() { category = (int)ConfigCategory.WLAN, type = (int)ConfigType.WSSID, name = "wssid", value1 = "SSID" , title = "SSID"},
                new Models.ConfigItem() { category = (int)ConfigCategory.WLAN, type = (int)ConfigType.WPASS, name = "wpass", value1 = "" , title = "Hasło"},
                new Models.ConfigItem() { category = (int)ConfigCategory.WLAN, type = (int)ConfigType.WDHCP, name = "wdhcp", value1 = "yes", title = "DHCP"},
                new Models.ConfigItem() { category = (int)ConfigCategory.WLAN, type = (int)ConfigType.WADDRESS, name = "waddress", value1 = "192.168.1.10", title = "Adres sieci"},
                new Models.ConfigItem() { category = (int)ConfigCategory.WLAN, type = (int)ConfigType.WNETMASK, name = "wnetmask", value1 = "255.255.255.0", title = "Maska sieci"},
                new Models.ConfigItem() { category = (int)ConfigCategory.WLAN, type = (int)ConfigType.WGATEWAY, name = "wgateway", value1 = "192.168.1.254", title = "Adres bramy sieci"},
                new Models.ConfigItem() { category = (int)ConfigCategory.WLAN, type = (int)ConfigType.WDNS1, name = "wdns1", value1 = "1.1.1.1", title = "Pierwszy DNS"},
                new Models.ConfigItem() { category = (int)ConfigCategory.WLAN, type = (int)ConfigType.WDNS2, name = "wdns2", value1 = "8.8.8.8", title = "Drugi DNS"},
                new Models.ConfigItem() { category = (int)ConfigCategory.WLAN, type = (int)ConfigType.WDNS3, name = "wdns3", value1 = "203.0.113.23" , title = "Trzeci DNS"},
                new Models.ConfigItem() { category = (int)ConfigCategory.WLAN, type = (int)ConfigType.WACTIVE, name = "wactive", value1 = "no", title = "Aktywny"},
                new Models.ConfigItem() { category = (int)ConfigCategory.WLAN, type = (int)ConfigType.WHIDDEN, name = "whidden", value1 = "no" , title = "SSID ukryte"},
                
                new Models.ConfigItem() { category = (int)ConfigCategory.MODEM, type = (int)ConfigType.PPPUSER, name = "gpppuser", value1 = "internet", title = "Użytkownik"},
                new Models.ConfigItem() { category = (int)ConfigCategory.MODEM, type = (int)ConfigType.PPPPASSWORD, name = "gppppassword", value1 = "internet", title = "Hasło"},
                new Models.ConfigItem() { category = (int)ConfigCategory.MODEM, type = (int)ConfigType.SIMPIN, name = "gsimpin", value1 = "", title = "Pin karty SIM"},
                new Models.ConfigItem() { category = (int)ConfigCategory.MODEM, type = (int)ConfigType.DIALUPNUMBER, name = "gdialupnumber", value1 = "*99#", title = "Numer telefonu"},
                new Models.ConfigItem() { category = (int)ConfigCategory.MODEM, type = (int)ConfigType.APN, name = "gapn", value1 = "internet", title = "Nazwa punktu dostępu"},
                new Models.ConfigItem() { category = (int)ConfigCategory.MODEM, type = (int)ConfigType.COM5, name = "gcom5", value1 = "yes", title = "Aktywny COM5"},
                new Models.ConfigItem() { category = (int)ConfigCategory.MODEM, type = (int)ConfigType.ACTIVE3G, name = "gactive", value1 = "no" , title = "Aktywny"},
                
                new Models.ConfigItem() { category = (int)ConfigCategory.COINS_DETECTOR, type = (int)ConfigType.CD_Active, name = "cd_active", value1 = "yes" , title = "Aktywny"},
                new Models.ConfigItem() { category = (int)ConfigCategory.COINS_DETECTOR, type = (int)ConfigType.CD_CoinTimeout, name = "cd_coinTimeout", value1 = "20000", title = "Czas wrzutu monety [ms]"},
                
                new Models.ConfigItem() { category = (int)ConfigCategory.CD_IMPULSE, type = (int)ConfigType.CDI_Active, name = "cdi_active", value1 = "yes", title = "Aktywny"},
            };

            #region Konfucja opcji fiskalnych
            // The fiscal block mixes receipt settings with communication and time-server entries
            // under one category. They are grouped by category code, not by type.
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.FISCAL_OPTIONS, type = (int)ConfigType.PRODUCT_NAME, name = "productName", value1 = "Mycie", title = "Nazwa produktu" });
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.FISCAL_OPTIONS, type = (int)ConfigType.CASH_REGISTER_NUMBER, name = "cashRegisterNumber", value1 = "0", title = "Numer kasy" });
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.FISCAL_OPTIONS, type = (int)ConfigType.TAX_RATE_TO_FISCAL, name = "taxRateToFiscal", value1 = "A", title = "Stawka VAT do fiskalizacji" });
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.FISCAL_OPTIONS, type = (int)ConfigType.VST_PC2_ENABLE, name = "vst_pc2_enable", value1 = "yes", title = "Komunikacja VST po PC2" });
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.FISCAL_OPTIONS, type = (int)ConfigType.CUSTOM_TIMESRV1, name = "customTimeServer1", value1 = "", title = "Własny sever czasu 1" });
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.FISCAL_OPTIONS, type = (int)ConfigType.CUSTOM_TIMESRV2, name = "customTimeServer2", value1 = "", title = "Własny sever czasu 2" });
            #endregion

            #region Konfiguracja komunikacji
            // The default `internet_iface` value matches the Ethernet block's default `iface`
            // value.
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.COMMUNITATION_OPTIONS, type = (int)ConfigType.INTERNET_IFACE, name = "internet_iface", value1 = "eth0", title = "Interfejs z dostępem do internetu" });
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.COMMUNITATION_OPTIONS, type = (int)ConfigType.NETWORK_MONITOR, name = "network_monitor", value1 = "yes", title = "Monitoruje działanie WLAN" });
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.COMMUNITATION_OPTIONS, type = (int)ConfigType.REFRESH_TIME, name = "refresh_time", value1 = "100", title = "Odstęp w sekundach monitora" });
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.COMMUNITATION_OPTIONS, type = (int)ConfigType.PING_ENABLE, name = "ping", value1 = "no", title = "Czy ma pingować na interfejsie internetowym" });
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.COMMUNITATION_OPTIONS, type = (int)ConfigType.PING_ADDRESS, name = "ping_address", value1 = "1.1.1.1", title = "Adres pingu" });
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.COMMUNITATION_OPTIONS, type = (int)ConfigType.MQTT_ENABLED, name = "mqtt_enabled", value1 = "yes", title = "MQTT aktywny" });
            #endregion

            #region Konfiguracja Proxy
            // The proxy is off by default, and its user and password default to empty strings.
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.PROXY_OPTIONS, type = (int)ConfigType.PROXY_ACTIVE, name = "proxy_active", value1 = "no", title = "Proxy aktywny" });
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.PROXY_OPTIONS, type = (int)ConfigType.PROXY_URL, name = "proxy_url", value1 = "http://", title = "Proxy URL" });
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.PROXY_OPTIONS, type = (int)ConfigType.PROXY_PORT, name = "proxy_port", value1 = "8080", title = "Port" });
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.PROXY_OPTIONS, type = (int)ConfigType.PROXY_OPTIONS, name = "proxy_options", value1 = "0", title = "Opcje" });
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.PROXY_OPTIONS, type = (int)ConfigType.PROXY_USER, name = "proxy_user", value1 = "", title = "Użytkownik" });
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.PROXY_OPTIONS, type = (int)ConfigType.PROXY_PASS, name = "proxy_pass", value1 = "", title = "Hasło" });
            #endregion

            #region CD_IMPULSE
            // `Cnt` is the category code and `Cnt2` the type code for the next generated item.
            // Both are reused and reset before each later generated block, so every block must set
            // both counters before adding items.
            int i, Cnt = (int)ConfigCategory.CD_IMPULSE_PIN0, Cnt2 = (int)ConfigType.CDIP0_Active;
            // This loop adds six pins with seven items each, 42 in total. For example, at i = 2
            // the category is `CD_IMPULSE_PIN0` + 2 = `CD_IMPULSE_PIN2`. The first type is
            // `CDIP0_Active` + 14 = `CDIP2_Active`, because `Cnt2` has already advanced 7 × 2
            // times.
            for (i = 0; i < 6; i++)
            {
                // Only pin 0 is active by default. The other pins start with "no".
                configDefinition.Add(new Models.ConfigItem() { category = Cnt, type = Cnt2, name = "cdip" + i + "_active", value1 = i == 0 ? "yes" : "no", title = "Aktywny" });
                Cnt2 += 1;
                configDefinition.Add(new Models.ConfigItem() { category = Cnt, type = Cnt2, name = "cdip" + i + "_coinType", value1 = "no", title = "Sposób płatności" });
                Cnt2 += 1;
                configDefinition.Add(new Models.ConfigItem() { category = Cnt, type = Cnt2, name = "cdip" + i + "_faceValue", value1 = "100", title = "Nominał monety [gr]" });
                Cnt2 += 1;
                configDefinition.Add(new Models.ConfigItem() { category = Cnt, type = Cnt2, name = "cdip" + i + "_minimalZeroTime", value1 = "70", title = "Minimalna długość zera [ms]" });
                Cnt2 += 1;
                configDefinition.Add(new Models.ConfigItem() { category = Cnt, type = Cnt2, name = "cdip" + i + "_minimalOneLen", value1 = "70", title = "Minimalna długośc jedynki [ms]" });
                Cnt2 += 1;
                configDefinition.Add(new Models.ConfigItem() { category = Cnt, type = Cnt2, name = "cdip" + i + "_maxZeroDisruptionTime", value1 = "140", title = "Maksmalna długość zakłócenia zera [ms]" });
                Cnt2 += 1;
                configDefinition.Add(new Models.ConfigItem() { category = Cnt, type = Cnt2, name = "cdip" + i + "_maxOneDisruptionTime", value1 = "140", title = "Maksymalna długość zakłócenia jedynki [ms]" });
                Cnt2 += 1;
                // The category advances once per pin, after all seven type codes for that pin have
                // been consumed.
                Cnt += 1;
            }

            // The second-port pin's seven settings repeat the impulse defaults but use named
            // codes, so they need neither loop counter.
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.CD_IMPULSE_PIN0Port1, type = (int)ConfigType.CDIP0P1_Active, name = "cdip0p1_active", value1 = "yes", title = "Aktywny" });
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.CD_IMPULSE_PIN0Port1, type = (int)ConfigType.CDIP0P1_CoinType, name = "cdip0p1_coinType", value1 = "no", title = "Sposób płatności" });
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.CD_IMPULSE_PIN0Port1, type = (int)ConfigType.CDIP0P1_FaceValue, name = "cdip0p1_faceValue", value1 = "100", title = "Nominał monety [gr]" });
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.CD_IMPULSE_PIN0Port1, type = (int)ConfigType.CDIP0P1_minimalZeroTime, name = "cdip0p1_minimalZeroTime", value1 = "70", title = "Minimalna długość zera [ms]" });
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.CD_IMPULSE_PIN0Port1, type = (int)ConfigType.CDIP0P1_minimalOneLen, name = "cdip0p1_minimalOneLen", value1 = "70", title = "Minimalna długośc jedynki [ms]" });
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.CD_IMPULSE_PIN0Port1, type = (int)ConfigType.CDIP0P1_maxZeroDisruptionTime, name = "cdip0p1_maxZeroDisruptionTime", value1 = "140", title = "Maksmalna długość zakłócenia zera [ms]" });
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.CD_IMPULSE_PIN0Port1, type = (int)ConfigType.CDIP0P1_maxOneDisruptionTime, name = "cdip0p1_maxOneDisruptionTime", value1 = "140", title = "Maksymalna długość zakłócenia jedynki [ms]" });
            
            // Each ccTalk device gets two items and one category. After this loop, `Cnt2` points
            // just past `CD_ccT2_DeviceID`, which is also where `CD_ccT0_0_Active` sits, but the
            // next block resets it explicitly anyway.
            Cnt = (int)ConfigCategory.CD_ccTalk_0; Cnt2 = (int)ConfigType.CD_ccT0_Active;
            for (i = 0; i < 3; i++)
            {
                configDefinition.Add(new Models.ConfigItem() { category = Cnt, type = Cnt2, name = "cdccT" + i + "_Active", value1 = "yes", title = "Aktywny" });
                Cnt2 += 1;
                // String concatenation runs left to right, so "" + 2 + i yields "2" followed by
                // the digit of i. For example, i = 1 gives "21", not 3. The defaults are therefore
                // "20", "21" and "22".
                configDefinition.Add(new Models.ConfigItem() { category = Cnt, type = Cnt2, name = "cdccT" + i + "_DeviceID", value1 = "" + 2 + i, title = "Identyfikator urządzenia" });
                Cnt2 += 1;
                Cnt += 1;
            }

            // The outer loop runs over three devices and the inner loop over 16 entries, adding
            // three items per entry, which makes 144 items in 48 categories.
            Cnt = (int)ConfigCategory.CD_ccTalk_0_PIN0; Cnt2 = (int)ConfigType.CD_ccT0_0_Active;
            for (i = 0; i < 3; i++)
            {
                for (int j = 0; j < 16; j++)
                {
                    // Both indices are embedded in the name, so i = 1 and j = 3 give
                    // `cdccT1_3_Active`. `UpdateItemAsync` and `CheckUpdateProfileConfig` identify
                    // items by this name.
                    configDefinition.Add(new Models.ConfigItem() { category = Cnt, type = Cnt2, name = "cdccT" + i + "_" + j + "_Active", value1 = "yes", title = "Aktywny" });
                    Cnt2 += 1;
                    configDefinition.Add(new Models.ConfigItem() { category = Cnt, type = Cnt2, name = "cdccT" + i + "_" + j + "_CoinType", value1 = "no", title = "Sposób płatności" });
                    Cnt2 += 1;
                    configDefinition.Add(new Models.ConfigItem() { category = Cnt, type = Cnt2, name = "cdccT" + i + "_" + j + "_FaceValue", value1 = "200", title = "Nominał monety [gr]" });
                    Cnt2 += 1;
                    // The category advances once per (device, entry) pair. For i = 1 and j = 3,
                    // after 19 earlier pairs, the category is `CD_ccTalk_0_PIN0` + 19 =
                    // `CD_ccTalk_1_PIN3`. The type is `CD_ccT0_0_Active` + 57 =
                    // `CD_ccT1_3_Active`.
                    Cnt += 1;
                }
            }
            #endregion

            #region CD_MDB
            // This loop adds three items for each of three devices. Each device's type codes are
            // consumed in the order Active, DeviceID, then MonetaryFormat32bit, matching the enum
            // layout.
            Cnt = (int)ConfigCategory.CD_MDB_0; Cnt2 = (int)ConfigType.CD_MDB0_Active;
            for (i = 0; i < 3; i++)
            {
                configDefinition.Add(new Models.ConfigItem() { category = Cnt, type = Cnt2, name = "mdb" + i + "_Active", value1 = "yes", title = "Aktywny" });
                Cnt2 += 1;

                // The device index selects the default DeviceID: 0 → "1", 1 → "2", 2 → "6". The
                // `Cnt2` increment sits inside each case, so each executed case advances the type
                // code exactly once.
                switch(i)
                {
                    case 0:
                        {
                            configDefinition.Add(new Models.ConfigItem() { category = Cnt, type = Cnt2, name = "mdb" + i + "_DeviceID", value1 = "1", title = "Identyfikator urządzenia"  });
                            Cnt2 += 1;
                            break;
                        }
                    case 1:
                        {
                            configDefinition.Add(new Models.ConfigItem() { category = Cnt, type = Cnt2, name = "mdb" + i + "_DeviceID", value1 = "2", title = "Identyfikator urządzenia" });
                            Cnt2 += 1;
                            break;
                        }
                    case 2:
                        {
                            configDefinition.Add(new Models.ConfigItem() { category = Cnt, type = Cnt2, name = "mdb" + i + "_DeviceID", value1 = "6", title = "Identyfikator urządzenia" });
                            Cnt2 += 1;
                            break;
                        }
                    case 3:
                        {
                            configDefinition.Add(new Models.ConfigItem() { category = Cnt, type = Cnt2, name = "mdb" + i + "_DeviceID", value1 = "12", title = "Identyfikator urządzenia" });
                            Cnt2 += 1;
                            break;
                        }
                }

                // The stored key ends in "32Bit" with a capital B, while the enum member ends in
                // "32bit". Lookups use this key string.
                configDefinition.Add(new Models.ConfigItem() { category = Cnt, type = Cnt2, name = "mdb" + i + "_MonetaryFormat32Bit", value1 = "no", title = "Format monet (32bit)" });
                Cnt2 += 1;
                Cnt += 1;
            }

            // Both counters are reset here. `Cnt2` would otherwise start on the unused `CD_MDB3`
            // members that follow `CD_MDB2_MonetaryFormat32bit`.
            Cnt = (int)ConfigCategory.CD_MDB_0_PIN0; Cnt2 = (int)ConfigType.CD_MDB0_0_Active;
            for (int TubeId = 0; TubeId < 3; TubeId++)
            {
                for (int j = 0; j < 16; j++)
                {
                    // The names use the `cdMdb` prefix, distinct from the `mdb` prefix of the
                    // device-level items above.
                    configDefinition.Add(new Models.ConfigItem() { category = Cnt, type = Cnt2, name = "cdMdb" + TubeId + "_" + j + "_Active", value1 = "yes", title = "Aktywny" });
                    Cnt2 += 1;
                    configDefinition.Add(new Models.ConfigItem() { category = Cnt, type = Cnt2, name = "cdMdb" + TubeId + "_" + j + "_CoinType", value1 = "no", title = "Sposób płatności" });
                    Cnt2 += 1;
                    configDefinition.Add(new Models.ConfigItem() { category = Cnt, type = Cnt2, name = "cdMdb" + TubeId + "_" + j + "_FaceValue", value1 = "200", title = "Nominał monety [gr]" });
                    Cnt2 += 1;
                    Cnt += 1;
                }
            }
            #endregion

            #region Konfiguracja impulsu na porcie 2
            // The second-port impulse input is inactive by default. Its pulse length is in seconds
            // and its tolerance in percent, unlike the millisecond timings of the other pins.
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.CD_IMPULSE_PIN0Port2, type = (int)ConfigType.CDIP0P2_Active, name = "cdip0p2_active", value1 = "no", title = "Aktywny" });
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.CD_IMPULSE_PIN0Port2, type = (int)ConfigType.CDIP0P2_CoinType, name = "cdip0p2_coinType", value1 = "no", title = "Sposób płatności" });
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.CD_IMPULSE_PIN0Port2, type = (int)ConfigType.CDIP0P2_FaceValue, name = "cdip0p2_faceValue", value1 = "100", title = "Nominał monety [gr]" });
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.CD_IMPULSE_PIN0Port2, type = (int)ConfigType.CDIP0P2_impulseLength, name = "cdip0p2_pulseLen", value1 = "120", title = "Długośc impulsu [s]" });
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.CD_IMPULSE_PIN0Port2, type = (int)ConfigType.CDIP0P2_impulseTolerance, name = "cdip0p2_pulseLenTolerance", value1 = "5", title = "Tolerancja długości impulsu [%]" });
            #endregion

            #region Konfiguracja WLAN w formacie hex
            // These items are filed under the WLAN category but appended here rather than into the
            // first WLAN block. This leaves every earlier position unchanged for
            // `CheckUpdateProfileConfig`'s positional comparison.
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.WLAN, type = (int)ConfigType.WSSID_HEX, name = "wssid_hex", value1 = "", title = "SSID w formacie hex" });
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.WLAN, type = (int)ConfigType.WPASS_HEX, name = "wpass_hex", value1 = "", title = "Hasło w formacie hex" });
            #endregion

            #region Polaryzacja i metoda detekcji impulsu
            // `cdip0p1_PulsePolarity` belongs to the second-port pin and defaults to "0". The
            // per-pin polarity items are added later, at the end of the constructor.
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.CD_IMPULSE_PIN0Port1, type = (int)ConfigType.CDIP0P1_PulsePolarity, name = "cdip0p1_PulsePolarity", value1 = "0", title = "Polaryzacja impulsu" });
            // This is kept as its own item with category `CD_IMPULSE_PIN0`, so profiles that
            // already store it still line up by position.
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.CD_IMPULSE_PIN0, type = (int)ConfigType.CDIP1_PulsePolarity_deprecated, name = "cdip1_PulsePolarity_deprecated", value1 = "0", title = "Polaryzacja impulsu" });

            // Pin p gets category `CD_IMPULSE_PIN0` + p and type `CDIP0K1_DetectionMethod` + p.
            // For example, pin 5 gets `CDIP0K6_DetectionMethod`.
            Cnt = (int)ConfigCategory.CD_IMPULSE_PIN0; Cnt2 = (int)ConfigType.CDIP0K1_DetectionMethod;
            for (i = 0; i < 6; i++)
            {
                configDefinition.Add(new Models.ConfigItem() { category = Cnt, type = Cnt2, name = "cdip" + i + "_DetectionMethod", value1 = "no", title = "Aktywny" });
                Cnt2 += 1;
                Cnt += 1;
            }
            // The second-port pin's detection method is stored under the `CDIP1_DetectionMethod`
            // code but with the `CD_IMPULSE_PIN0Port1` category and the name
            // `cdip0p1_DetectionMethod`.
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.CD_IMPULSE_PIN0Port1, type = (int)ConfigType.CDIP1_DetectionMethod, name = "cdip0p1_DetectionMethod", value1 = "no", title = "Aktywny" });
            #endregion

            #region Konfigiuracja urządzenia BINARY
            // A single card-payment switch for the binary device, off by default.
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.CD_BINARY, type = (int)ConfigType.CDIP6_CardPayment, name = "cdip_bin_CardPayment", value1 = "no", title = "Płatność kartą" });

            // Each of the six binary ports gets its own category, from `CD_B_2_PIN1` upward, with
            // names counting from 0. So i = 0 produces `cdip_bin0_PortActive` with type
            // `CD_B0_1_Active` and category `CD_B_2_PIN1`.
            Cnt = (int)ConfigCategory.CD_B_2_PIN1; Cnt2 = (int)ConfigType.CD_B0_1_Active;
            for (i = 0; i < 6; i++)
            {
                configDefinition.Add(new Models.ConfigItem() { category = Cnt, type = Cnt2, name = "cdip_bin" + i + "_PortActive", value1 = "no", title = "Aktywny" });
                Cnt2 += 1;
                Cnt += 1;
            }
            // Unlike the other loops, this one never changes `Cnt`, so all 32 slot values share
            // the `CD_BINARY` category. Only the type code advances, so i = 0 gives
            // `cd_bin0_SlotValue` with type `CD_BIN_Slot_Value1`.
            Cnt = (int)ConfigCategory.CD_BINARY; Cnt2 = (int)ConfigType.CD_BIN_Slot_Value1;
            for (i = 0; i < 32; i++)
            {
                configDefinition.Add(new Models.ConfigItem() { category = Cnt, type = Cnt2, name = "cd_bin" + i + "_SlotValue", value1 = "", title = "Wartość" });
                Cnt2 += 1;
            }
            #endregion

            #region Dodanie polarności impulsu
            // The per-pin polarity items are appended after the binary block even though they
            // belong to pins 0 to 5. Because they are appended, positions already stored stay
            // aligned.
            Cnt = (int)ConfigCategory.CD_IMPULSE_PIN0; Cnt2 = (int)ConfigType.CDIP0_PulsePolarity;
            for (i = 0; i < 6; i++)
            {
                // The title is numbered from 1 while the name is numbered from 0. For example, i =
                // 0 gives the name `cdip0_PulsePolarity` and the title "Polaryzacja impulsu 1".
                configDefinition.Add(new Models.ConfigItem() { category = Cnt, type = Cnt2, name = "cdip" + i + "_PulsePolarity", value1 = "0", title = "Polaryzacja impulsu " + (i+1) });
                Cnt += 1;
                Cnt2 += 1;
            }
            #endregion

            #region Dodanie konfiguracji Aquarama
            // The last item in the list. Any new setting goes after this line to keep stored
            // positions aligned.
            configDefinition.Add(new Models.ConfigItem() { category = (int)ConfigCategory.AQUARAMA, type = (int)ConfigType.Aquarama_RS232_Active, name = "Aquarama_RS232_Active", value1 = "no", title = "Aktywny" });
            #endregion

        }

        /// <summary>
        /// Returns the number of definitions built by the constructor. This is the same count
        /// `CheckUpdateProfileConfig` compares against the stored rows.
        /// </summary>
        public int getCfgItemsCount()
        {
            return configDefinition.Count;
        }

        /// <summary>
        /// Inserts one row per definition for profile `p`, one at a time and in list order. The
        /// stored rows therefore appear in the same sequence that `CheckUpdateProfileConfig` later
        /// compares position by position.
        /// </summary>
        public async Task<bool> InitProfileConfig(Models.Profile p)
        {
            foreach (Models.ConfigItem i in configDefinition)
            {
                // The shared definition objects are rewritten before each insert. After this loop,
                // every item in `configDefinition` carries `id` 0 and `p.id` as its `id_profile`,
                // until another caller changes them.
                i.id = 0;
                i.id_profile = p.id;
                // Each insert is awaited before the next one starts. The boolean from
                // `AddItemAsync` is discarded, so a failed insert does not stop the loop or change
                // the returned true.
                await AddItemAsync(i);
            }

            return await Task.FromResult(true);
        }

        /// <summary>
        /// Sprawdza, czy nie należy uzupełnić brakujących konfiguracji dla profilu.
        /// Jeśli należy, to uzupełnia (w razie aktualizacji programu)
        /// </summary>
        /// <param name="profile_id"></param>
        /// <returns></returns>
        public async Task<bool> CheckUpdateProfileConfig(int profile_id)
        {
            // Loads every stored row for the profile. The comparison below assumes they come back
            // in the order they were inserted.
            List<Models.ConfigItem> dbItems = await GetItemByProfileAsync(profile_id);

            // An equal count is taken to mean the profile is complete, and it returns false
            // without comparing names or categories.
            if(dbItems.Count == configDefinition.Count)
            {
                return await Task.FromResult(false);
            }

            // `i` indexes the stored rows and advances only on a match. Definitions that do not
            // match are inserted without consuming a stored row.
            int i = 0;
            bool updateNeed = false;
            foreach(Models.ConfigItem j in configDefinition)
            {
                // A definition counts as present when the stored row at the current index has the
                // same name (exact, case-sensitive) and the same category. For example, with
                // stored rows A, B, C and definitions A, B, X, C, D: A and B match, X is inserted,
                // C matches, and D is inserted because i has reached 3. The type code is not
                // compared.
                if(i >= dbItems.Count || (!dbItems[i].name.Equals(j.name)) || dbItems[i].category != j.category)
                {
                    updateNeed = true;
                    // As in `InitProfileConfig`, the shared definition object itself is inserted,
                    // so its default `value1`, or a value written earlier through
                    // `UpdateItemAsync`, becomes the stored value.
                    j.id = 0;
                    j.id_profile = profile_id;
                    await AddItemAsync(j);
                }
                else i++;
            }

            // Returns true when at least one definition was inserted, and false when all positions
            // matched despite the counts differing.
            return await Task.FromResult(updateNeed);
        }

        /// <summary>
        /// Inserts one row and reports success when `InsertAsync` returns a positive count. A zero
        /// count produces false. An exception from the connection is not caught here.
        /// </summary>
        public async Task<bool> AddItemAsync(Models.ConfigItem item)
        {
            int numberOfInsertions = await Globals.dbConnection.InsertAsync(item);
            if (numberOfInsertions > 0)
                return await Task.FromResult(true);
            else
                return await Task.FromResult(false);
        }

        /// <summary>
        /// Changes a single setting in two places: the database row for the current global profile,
        /// and the matching in-memory definition.
        /// </summary>
        public async Task<bool> UpdateItemAsync(Models.ConfigItem item)
        {
            // The three ? placeholders are bound positionally in the order value, name, then
            // profile id. Only `value1` is written, and the name is used as the `LIKE` pattern.
            string updateCmd = "UPDATE ConfigItem SET Value1 = ? WHERE name LIKE ? AND id_profile = ?";
            // The profile comes from `Globals.profile`, not from `item.id_profile`, so the row
            // updated belongs to the current global profile whatever profile the item carries. The
            // query's result is discarded.
            await Globals.dbConnection.QueryAsync<Models.ConfigItem>(updateCmd, item.value1, item.name, Globals.profile.id);


            // Updating the in-memory definition means `GetItemsAsync` returns the new value, and
            // later `InitProfileConfig` or `CheckUpdateProfileConfig` calls on this instance
            // insert it as the starting value.
            foreach(Models.ConfigItem i in configDefinition)
            {
                if(i.name.Equals(item.name))
                {
                    // Only the first definition whose name matches exactly is updated, and the
                    // loop stops there. If no name matches, the list is left unchanged.
                    i.value1 = item.value1;
                    break;
                }
            }
            // Returns true regardless of whether any database row or definition was changed.
            return await Task.FromResult(true);
        }

        /// <summary>
        /// Returns false without deleting anything, and `id` is not read.
        /// </summary>
        public Task<bool> DeleteItemAsync(string id)
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Returns a completed task holding null for any `item_id`, and nothing is read from the
        /// database.
        /// </summary>
        public Task<Models.ConfigItem> GetItemAsync(string item_id)
        {
            return Task.FromResult<Models.ConfigItem>(null);
        }

        /// <summary>
        /// Filters on `id_profile` and returns the matching rows as a list. With no rows for the
        /// profile, the list is empty rather than null, and `CheckUpdateProfileConfig` then inserts
        /// every definition.
        /// </summary>
        public Task<List<Models.ConfigItem>> GetItemByProfileAsync(int profileId)
        {
            return Globals.dbConnection.Table<Models.ConfigItem>().Where(c => c.id_profile == profileId).ToListAsync();            
        }

        /// <summary>
        /// Returns the in-memory definition list itself, not database rows, including any values
        /// written by `UpdateItemAsync`. `forceRefresh` is not read.
        /// </summary>
        public Task<IEnumerable<Models.ConfigItem>> GetItemsAsync(bool forceRefresh = false)
        {
            return Task.FromResult<IEnumerable<Models.ConfigItem>>(configDefinition);
        }
    }
}
