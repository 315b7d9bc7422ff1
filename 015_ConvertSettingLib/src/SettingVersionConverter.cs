/*
 * Upgrades a settings JSON document from the revision stored in attributes.schema_revision to a
 * requested higher revision, then validates the result against that revision's JSON schema file.
 * ConvertSetting parses the text, reads the revision and hands off to Convert, which runs the
 * single-step upgraders in order (1→2, 2→3, 3→4), each one taking the object returned by the one
 * before. The steps rewrite the tree with the path helpers Move and Remove and a few
 * section-specific rebuilders. Most of these helpers deep-clone their input and return a new tree,
 * while SetSchemaRevision edits its argument in place. A parse error, a failed conversion or
 * schema errors each make ConvertSetting print a message and return (-1, null); on success it
 * returns 0 and the indented JSON followed by CRLF.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using NJsonSchema;
using NJsonSchema.Validation;
using Umbrella.Common.Util;
using Umbrella.Common.Log;
using Umbrella.PF.Control.Deploy;

namespace ConvertSettingLib
{
    /// <summary>
    /// Stateless static converter; schema files are located through SettingUtils.GetSchemaPath and
    /// read from disk on every validation.
    /// </summary>
    public class SettingVersionConverter
    {
        /// <summary>
        /// Version convert for setting file.
        /// </summary>
        /// <param name="sourceJsonString">Source json string</param>
        /// <param name="version">Destination version</param>
        /// <returns>Tuple&lt;int, string&gt; Item1 value, converting result. On success, 0, On error, -1. <br/>Item2 value, a converted data.</returns>
        public static (int, string) ConvertSetting(string sourceJsonString, int version)
        {
            var destinationJsonFileVersion = version;

            JObject sourceJsonJObject;
            // Only JsonReaderException is turned into (-1, null); any other exception from the
            // parse propagates to the caller.
            try
            {
                sourceJsonJObject = JsonUtil.ParseToJObjectWoTimeZoneConversion(sourceJsonString);
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                Console.WriteLine("Parse error.");
                return (-1, null);
            }

            // Read outside any try, so a document with no attributes object throws out of
            // ConvertSetting instead of returning -1.
            var sourceJsonFileVersion = GetSchemaRevision(sourceJsonJObject);
            // Example: revision 1 with version 3 yields a tree upgraded through 1→2 and 2→3, while
            // an equal revision or a lower target yields null.
            var destinationJsonJObject = Convert(sourceJsonJObject, sourceJsonFileVersion, destinationJsonFileVersion);

            // Null covers a target above the latest revision, a downgrade, an equal revision, and
            // a null coming out of any upgrade step.
            if (destinationJsonJObject == null)
            {
                Console.WriteLine("Convert State: Convert setting failed.");
                return (-1, null);
            }

            // Serialised before validation but returned only when validation passes;
            // JObject.ToString() gives indented JSON, and CRLF is appended so the output ends with
            // a line break.
            var destinationJsonString = destinationJsonJObject.ToString() + "\r\n";

            // Validation uses the requested version's schema, which after a successful Convert
            // matches the schema_revision written by the last upgrade step that ran.
            var errorMessages = IsValid(destinationJsonJObject, destinationJsonFileVersion);
            if (0 < errorMessages.Count)
            {
                Console.WriteLine("errors:");
                foreach (var errorMessage in errorMessages)
                {
                    Console.WriteLine("  " + errorMessage);
                }
                return (-1, null);
            }
            else
            {
                return (0, destinationJsonString);
            }
        }

        /// <summary>
        /// Runs the upgrade chain on a deep copy of the input, from sourceJsonFileVersion up to
        /// destinationJsonFileVersion. Only the upgrade branch returns the tree, so equal versions,
        /// a lower target and a target above the latest revision all give null.
        /// </summary>
        private static JObject Convert(JObject sourceJsonJObject, int sourceJsonFileVersion, int destinationJsonFileVersion)
        {
            // The same literal appears in IsValid; together with the last upgrade block below it
            // bounds the revisions this class handles.
            int schemaLatest = 4;

            if (schemaLatest < destinationJsonFileVersion)
            {
                Console.WriteLine("Convert State: The latest version of the schema is " + schemaLatest.ToString() + ".");
                return null;
            }

            var destinationJsonJObject = (JObject)sourceJsonJObject.DeepClone();
            // Each block runs only when the working revision equals its start and the target is
            // above it, and the increment lets the next block match only if consecutive revision
            // numbers differ by one. Trace for source 1, target 3: V1ToV2 runs (now 2), V2ToV3
            // runs (now 3), and V3ToV4 is skipped because 3 is not above 3.
            if (sourceJsonFileVersion < destinationJsonFileVersion)
            {
                if ((sourceJsonFileVersion == (int)SchemaDefinition.RevisionNumber.MFP_Rev1)
                    && (destinationJsonFileVersion > (int)SchemaDefinition.RevisionNumber.MFP_Rev1))
                {
                    // If this step returns null, the next step's DeepClone on null throws inside
                    // its try and its catch returns null, so the null carries through to
                    // ConvertSetting.
                    destinationJsonJObject = ConvertV1ToV2(destinationJsonJObject);
                    sourceJsonFileVersion++;
                }
                if ((sourceJsonFileVersion == (int)SchemaDefinition.RevisionNumber.MFP_Rev2)
                    && (destinationJsonFileVersion > (int)SchemaDefinition.RevisionNumber.MFP_Rev2))
                {
                    destinationJsonJObject = ConvertV2ToV3(destinationJsonJObject);
                    sourceJsonFileVersion++;
                }
                if ((sourceJsonFileVersion == (int)SchemaDefinition.RevisionNumber.MFP_Rev3)
                    && (destinationJsonFileVersion > (int)SchemaDefinition.RevisionNumber.MFP_Rev3))
                {
                    destinationJsonJObject = ConvertV3ToV4(destinationJsonJObject);
                    sourceJsonFileVersion++;
                }

                return destinationJsonJObject;
            }
            else if (sourceJsonFileVersion > destinationJsonFileVersion)
            {
                Console.WriteLine("Convert State: You can not convert the setting file version down.");
                return null;
            }

            return null;
        }

        /// <summary>
        /// Convert method from JSON Schema Rev.1 to Rev.2
        /// </summary>
        /// <param name="sourceJsonJObject">Sorce Json</param>
        /// <returns>Converted Json</returns>
        private static JObject ConvertV1ToV2(JObject sourceJsonJObject)
        {
            JObject destinationJsonJObject;

            try
            {
                destinationJsonJObject = (JObject)sourceJsonJObject.DeepClone();
            }
            catch
            {
                return null;
            }

            // Stamped before the structural edits; SetSchemaRevision removes and re-adds the
            // property, so schema_revision ends up last inside attributes.
            SetSchemaRevision(destinationJsonJObject, (int)SchemaDefinition.RevisionNumber.MFP_Rev2);

            // Move creates the missing fax.fax.setup_receive objects on the way and prunes
            // display.fax branches that become empty.
            destinationJsonJObject = Move(destinationJsonJObject,
                                          "$.settings.display.fax.setup_receive.fax_preview_enabled",
                                          "$.settings.fax.fax.setup_receive.fax_preview_enabled");

            // Remove also deletes parent objects left empty, so once all three screen keys are
            // gone an empty general_setup.screen disappears too, and so on upward.
            destinationJsonJObject = Remove(destinationJsonJObject, "$.settings.display.general_setup.screen.home_screen");
            destinationJsonJObject = Remove(destinationJsonJObject, "$.settings.display.general_setup.screen.copy_screen");
            destinationJsonJObject = Remove(destinationJsonJObject, "$.settings.display.general_setup.screen.scan_screen");

            // Each rebuilder works on a separate part of the tree and receives the tree returned
            // by the call before it.
            destinationJsonJObject = SolutionsApplicationEntryV1ToV2(destinationJsonJObject);
            destinationJsonJObject = PublicSettingV1ToV2(destinationJsonJObject);
            destinationJsonJObject = GroupSettingV1ToV2(destinationJsonJObject);

            // "$.settings.administrator.solutions.solutions_application_entry.{{solutions_application_id}}.url"のenum検証で`url`が`未入力`だとNGになるので空なら削除する処理を追加
            destinationJsonJObject = RemoveEnumErrorV1ToV2(destinationJsonJObject);

            return destinationJsonJObject;
        }

        /// <summary>
        /// Convert method from JSON Schema Rev.2 to Rev.3
        /// </summary>
        /// <param name="sourceJsonJObject">Sorce Json</param>
        /// <returns>Converted Json</returns>
        private static JObject ConvertV2ToV3(JObject sourceJsonJObject)
        {
            JObject destinationJsonJObject;

            try
            {
                destinationJsonJObject = (JObject)sourceJsonJObject.DeepClone();
            }
            catch
            {
                return null;
            }

            SetSchemaRevision(destinationJsonJObject, (int)SchemaDefinition.RevisionNumber.MFP_Rev3);

            // Turns string copy_macro_id values in each carbon_macro element into JSON integers,
            // e.g. "3" becomes 3. Values that do not parse as int stay as they are, and a tree
            // without carbon_macro is returned unchanged.
            string p = $"$.settings.printer.carbon_copy.carbon_macro";
            var n = destinationJsonJObject.SelectToken(p);
            if (n != null)
            {
                // carbon_macro must be an array here, since the token is cast to JArray before it
                // is indexed.
                for (int itr = 0; itr < ((JArray)n).Count; itr++)
                {
                    JToken ir = n[itr];
                    string q = $"$.copy_macro_id";
                    // In this query "$" refers to the element ir itself, so it reads that
                    // element's own copy_macro_id.
                    var copyMacroIdNode = ir.SelectToken(q);
                    if (copyMacroIdNode != null)
                    {
                        int value;
                        // An integer already in place also parses and is written back with the
                        // same value; the token's parent is its JProperty, whose Value is
                        // replaced.
                        if (int.TryParse(copyMacroIdNode.ToString(), out value))
                        {
                            ((JProperty)copyMacroIdNode.Parent).Value = value;
                        }
                    }
                }
            }
            return destinationJsonJObject;
        }

        /// <summary>
        /// Convert method from JSON Schema Rev.3 to Rev.4
        /// </summary>
        /// <param name="sourceJsonJObject">Sorce Json</param>
        /// <returns>Converted Json</returns>
        private static JObject ConvertV3ToV4(JObject sourceJsonJObject)
        {
            JObject destinationJsonJObject;

            try
            {
                destinationJsonJObject = (JObject)sourceJsonJObject.DeepClone();
            }
            catch
            {
                return null;
            }

            SetSchemaRevision(destinationJsonJObject, (int)SchemaDefinition.RevisionNumber.MFP_Rev4);
            // If these four keys were the only content of tray_priority_inkmodel, the last Remove
            // also drops that object and any ancestor it leaves empty.
            destinationJsonJObject = Remove(destinationJsonJObject, "$.settings.printer.tray.tray_priority_inkmodel.tray_priority_print");
            destinationJsonJObject = Remove(destinationJsonJObject, "$.settings.printer.tray.tray_priority_inkmodel.tray_priority_photo");
            destinationJsonJObject = Remove(destinationJsonJObject, "$.settings.printer.tray.tray_priority_inkmodel.tray_priority_fax");
            destinationJsonJObject = Remove(destinationJsonJObject, "$.settings.printer.tray.tray_priority_inkmodel.tray_priority_copy");
            return destinationJsonJObject;
        }

        /// <summary>
        /// Convert method from JSON Schema Rev.4 to Rev.3
        /// </summary>
        /// <param name="sourceJsonJObject">Sorce Json</param>
        /// <returns>Converted Json</returns>
        private static JObject ConvertV4ToV3(JObject sourceJsonJObject)
        {
            // this method is a no op.
            return sourceJsonJObject;
        }

        /// <summary>
        /// Convert method from JSON Schema Rev.3 to Rev.2
        /// </summary>
        /// <param name="sourceJsonJObject">Sorce Json</param>
        /// <returns>Converted Json</returns>
        private static JObject ConvertV3ToV2(JObject sourceJsonJObject)
        {
            // this method is a no op.
            return sourceJsonJObject;
        }

        /// <summary>
        /// Convert method from JSON Schema Rev.2 to Rev.1
        /// </summary>
        /// <param name="sourceJsonJObject">Sorce Json</param>
        /// <returns>Converted Json</returns>
        private static JObject ConvertV2ToV1(JObject sourceJsonJObject)
        {
            // Sets revision 1 and moves fax_preview_enabled back under display; the other Rev2
            // changes made by ConvertV1ToV2 stay as they are.
            var destinationJsonJObject = (JObject)sourceJsonJObject.DeepClone();

            SetSchemaRevision(destinationJsonJObject, (int)SchemaDefinition.RevisionNumber.MFP_Rev1);

            destinationJsonJObject = Move(destinationJsonJObject,
                                          "$.settings.fax.fax.setup_receive.fax_preview_enabled",
                                          "$.settings.display.fax.setup_receive.fax_preview_enabled");

            return destinationJsonJObject;
        }

        /// <summary>
        /// Replaces the Rev1 list at administrator.solutions.solutions_application_entry with an
        /// object holding menu and option arrays plus optional login and logout objects. Entries
        /// are routed by trigger_type, and any with an empty application_id or another trigger type
        /// are dropped. Example: [login A, menu B, login C, option D] becomes login {A}, menu [{B,
        /// menu_id 1}], option [{D, option_id 1}], and C is dropped because login already exists.
        /// </summary>
        private static JObject SolutionsApplicationEntryV1ToV2(JObject sourceJsonJObject)
        {
            JObject destinationJsonJObject = (JObject)sourceJsonJObject.DeepClone();

            // 移動前なので元データのListを用意しておく
            var items = destinationJsonJObject.DeepClone().SelectTokens("$.settings.administrator.solutions.solutions_application_entry").Values();

            // 空だとIList化した時にエラーが発生するため空チェック
            var rootNode = destinationJsonJObject.SelectToken("$.settings.administrator.solutions.solutions_application_entry");
            // An absent or empty list skips the rewrite and leaves the old node as it is.
            if (rootNode != null && rootNode.HasValues)
            {
                // 移動したいデータを削除する
                ((JProperty)rootNode.Parent).Remove();

                // Added back as a new property of solutions, so it comes after that object's other
                // members.
                var newSolutionsApplicationEntry = new JObject();
                ((JObject)destinationJsonJObject.SelectToken("$.settings.administrator.solutions")).Add(new JProperty("solutions_application_entry", newSolutionsApplicationEntry));

                // menu_id and option_id count entries as they are accepted, starting at 1, without
                // regard to their positions in the source list.
                int newMenuId = 1;
                var newMenu = new JArray();
                newSolutionsApplicationEntry.Add(new JProperty("menu", newMenu));
                
                int newOptionId = 1;
                var newOption = new JArray();
                newSolutionsApplicationEntry.Add(new JProperty("option", newOption));

                foreach (var item in items)
                {
                    // Each source entry must provide all five keys; a missing key yields null and
                    // the ToString call throws.
                    string appId = item["application_id"].ToString();
                    string argument = item["argument"].ToString();
                    string displayName = item["display_name"].ToString();
                    string triggerType = item["trigger_type"].ToString();
                    string url = item["url"].ToString();

                    // トリガータイプ = loginだと最初に見つかったものが、名前空間 solutions_application_entry.login に挿入される。
                    if (triggerType == "login" && appId != "")
                    {
                        // 新規時はloginが無いのでnullにしておく
                        if (destinationJsonJObject.SelectToken("$.settings.administrator.solutions.solutions_application_entry.login") == null)
                        {
                            var jo = new JObject(
                                new JProperty("application_id", appId),
                                new JProperty("argument", argument),
                                new JProperty("url", url)
                            );
                            var jp = new JProperty("login", jo);

                            // This property is attached to destinationJsonJObject at once, so the
                            // SelectToken check above finds it and every later login entry is
                            // skipped.
                            newSolutionsApplicationEntry.Add(jp);
                        }
                    }
                    // トリガータイプ = logoutだと最初に見つかったものが、名前空間 solutions_application_entry.logout に挿入される。
                    else if (triggerType == "logout" && appId != "")
                    {
                        // 新規時はlogoutが無いのでnullにしておく
                        if (destinationJsonJObject.SelectToken("$.settings.administrator.solutions.solutions_application_entry.logout") == null)
                        {
                            var jo = new JObject(
                                new JProperty("application_id", appId),
                                new JProperty("argument", argument),
                                new JProperty("url", url)
                            );
                            var jp = new JProperty("logout", jo);

                            // As with login, only the first logout entry with an application_id is
                            // kept.
                            newSolutionsApplicationEntry.Add(jp);
                        }
                    }
                    // トリガータイプ = menuで、nはオブジェクト配列の並び順に1から10の中で使われていない一番小さい値が、名前空間 solutions_application_entry.menu[n] に挿入される。
                    else if (triggerType == "menu" && appId != "")
                    {
                        // トリガー数は10まで
                        if (newMenu.Count < 10)
                        {
                            // Menu entries are the only ones that keep display_name; menu entries
                            // after the tenth accepted one are dropped.
                            var jo = new JObject(
                                new JProperty("application_id", appId),
                                new JProperty("argument", argument),
                                new JProperty("display_name", displayName),
                                new JProperty("menu_id", newMenuId),
                                new JProperty("url", url)
                            );

                            newMenu.Add(jo);

                            // Example: three accepted menu entries receive menu_id 1, 2 and 3 even
                            // if skipped entries sat between them in the source.
                            ++newMenuId;
                        }
                    }
                    // トリガータイプ = optionで、nはオブジェクト配列の並び順(-1)に0から4の中で使われていない一番小さい値が、名前空間 solutions_application_entry.option[n] に挿入される。
                    else if (triggerType == "option" && appId != "")
                    {
                        // トリガー数は5まで
                        if (newOption.Count < 5)
                        {
                            // Option entries get option_id from 1 and no display_name; entries
                            // after the fifth accepted one are dropped.
                            var jo = new JObject(
                                new JProperty("application_id", appId),
                                new JProperty("argument", argument),
                                new JProperty("option_id", newOptionId),
                                new JProperty("url", url)
                            );

                            newOption.Add(jo);

                            ++newOptionId;
                        }
                    }
                }
            }

            // When the rewrite was skipped this is just the clone of the input.
            return destinationJsonJObject;
        }

        /// <summary>
        /// Turns the flat Rev1 keys of the public restricted_functions object into nested Rev2
        /// paths under that same object, e.g. page_limits_max_page becomes
        /// page_limits.print.max_pages and scan_to_usb_enabled becomes scan.local.usb_enabled. Keys
        /// missing from the source are skipped by Move, so partial input is accepted.
        /// </summary>
        private static JObject PublicSettingV1ToV2(JObject sourceJsonJObject)
        {
            JObject destinationJsonJObject = (JObject)sourceJsonJObject.DeepClone();

            // Move and Remove split paths on '.', so each segment here must be a plain key
            // containing no dots or brackets.
            string pf = "$.settings.administrator.restriction_management.secure_function_lock.public_setting.restricted_functions";
            string sf1 = "fax_receive_enabled";
            string st1 = "fax.receive_enabled";
            string sf2 = "fax_send_enabled";
            string st2 = "fax.send_enabled";
            string sf3 = "page_limits_color_enabled";
            string st3 = "page_limits.print.color_enabled";
            string sf4 = "page_limits_max_page";
            string st4 = "page_limits.print.max_pages";
            string sf5 = "pc_scan_enabled";
            string st5 = "scan.remote.pc_enabled";
            string sf6 = "scan_to_email_server_enabled";
            string st6 = "scan.remote.email_server_enabled";
            string sf7 = "scan_to_ftp_enabled";
            string st7 = "scan.remote.ftp_enabled";
            string sf8 = "scan_to_http_enabled";
            string st8 = "scan.remote.http_enabled";
            string sf9 = "scan_to_network_enabled";
            string st9 = "scan.remote.network_enabled";
            string sf10 = "scan_to_share_point_enabled";
            string st10 = "scan.remote.share_point_enabled";
            string sf11 = "scan_to_usb_enabled";
            string st11 = "scan.local.usb_enabled";
            string sf12 = "web_connected_download_enabled";
            string st12 = "web.download_enabled";
            string sf13 = "web_connected_upload_enabled";
            string st13 = "web.upload_enabled";
            string sf14 = "ws_scan_enabled";
            string st14 = "scan.remote.ws_enabled";
            string sf15 = "page_limits_enabled";
            string sf16 = "scan_enabled";
            string sf17 = "scan_to_apps_enabled";

            // Move creates intermediate objects such as fax or scan.remote on first use and reuses
            // them for the keys that follow.
            destinationJsonJObject = Move(destinationJsonJObject, $"{pf}.{sf1}", $"{pf}.{st1}");
            destinationJsonJObject = Move(destinationJsonJObject, $"{pf}.{sf2}", $"{pf}.{st2}");
            destinationJsonJObject = Move(destinationJsonJObject, $"{pf}.{sf3}", $"{pf}.{st3}");
            destinationJsonJObject = Move(destinationJsonJObject, $"{pf}.{sf4}", $"{pf}.{st4}");
            destinationJsonJObject = Move(destinationJsonJObject, $"{pf}.{sf5}", $"{pf}.{st5}");
            destinationJsonJObject = Move(destinationJsonJObject, $"{pf}.{sf6}", $"{pf}.{st6}");
            destinationJsonJObject = Move(destinationJsonJObject, $"{pf}.{sf7}", $"{pf}.{st7}");
            destinationJsonJObject = Move(destinationJsonJObject, $"{pf}.{sf8}", $"{pf}.{st8}");
            destinationJsonJObject = Move(destinationJsonJObject, $"{pf}.{sf9}", $"{pf}.{st9}");
            destinationJsonJObject = Move(destinationJsonJObject, $"{pf}.{sf10}", $"{pf}.{st10}");
            destinationJsonJObject = Move(destinationJsonJObject, $"{pf}.{sf11}", $"{pf}.{st11}");
            destinationJsonJObject = Move(destinationJsonJObject, $"{pf}.{sf12}", $"{pf}.{st12}");
            destinationJsonJObject = Move(destinationJsonJObject, $"{pf}.{sf13}", $"{pf}.{st13}");
            destinationJsonJObject = Move(destinationJsonJObject, $"{pf}.{sf14}", $"{pf}.{st14}");
            // These three flags have no Rev2 target and are deleted; Remove drops
            // restricted_functions too only if nothing else remains in it.
            destinationJsonJObject = Remove(destinationJsonJObject, $"{pf}.{sf15}");
            destinationJsonJObject = Remove(destinationJsonJObject, $"{pf}.{sf16}");
            destinationJsonJObject = Remove(destinationJsonJObject, $"{pf}.{sf17}");

            return destinationJsonJObject;
        }

        /// <summary>
        /// Rebuilds each Rev1 group_setting entry into the Rev2 shape, using the same nested
        /// restricted_functions layout that PublicSettingV1ToV2 produces for the public setting.
        /// Unlike that method it builds fresh objects, so only the mapped keys survive, and keys
        /// such as page_limits_enabled or scan_enabled are not carried over.
        /// </summary>
        private static JObject GroupSettingV1ToV2(JObject sourceJsonJObject)
        {
            JObject destinationJsonJObject = (JObject)sourceJsonJObject.DeepClone();

            // 移動前なので元データのListを用意しておく
            var items = destinationJsonJObject.DeepClone().SelectTokens("$.settings.administrator.restriction_management.secure_function_lock.group_setting").Values();

            // 空だとIList化した時にエラーが発生するため空チェック
            var rootNode = destinationJsonJObject.SelectToken("$.settings.administrator.restriction_management.secure_function_lock.group_setting");
            // Same guard and remove-then-re-add sequence as SolutionsApplicationEntryV1ToV2;
            // group_setting is added back as an array at the end of secure_function_lock.
            if (rootNode != null && rootNode.HasValues)
            {
                // 移動したいデータを削除する
                ((JProperty)rootNode.Parent).Remove();

                var newGroupSetting = new JArray();
                ((JObject)destinationJsonJObject.SelectToken("$.settings.administrator.restriction_management.secure_function_lock")).Add(new JProperty("group_setting", newGroupSetting));

                foreach (var item in items)
                {
                    // group_id keeps its JSON token type while group_name is turned into a string;
                    // each group needs group_name and a restricted_functions object, or these
                    // lookups throw.
                    var jp_group_id = new JProperty("group_id", item["group_id"]);
                    var jp_group_name = new JProperty("group_name", item["group_name"].ToString());

                    var jp_apps_enabled = new JProperty("apps_enabled", item["restricted_functions"]["apps_enabled"]);
                    var jp_copy_enabled = new JProperty("copy_enabled", item["restricted_functions"]["copy_enabled"]);
                    var jp_print_enabled = new JProperty("print_enabled", item["restricted_functions"]["print_enabled"]);
                    var jp_usb_direct_enabled = new JProperty("usb_direct_print_enabled", item["restricted_functions"]["usb_direct_print_enabled"]);

                    // The renaming happens here: the value of fax_receive_enabled becomes
                    // receive_enabled, which is placed under fax below.
                    var jp_fax_receive_enabled = new JProperty("receive_enabled", item["restricted_functions"]["fax_receive_enabled"]);
                    var jp_fax_send_enabled = new JProperty("send_enabled", item["restricted_functions"]["fax_send_enabled"]);

                    var jp_page_limits_color_enabled = new JProperty("color_enabled", item["restricted_functions"]["page_limits_color_enabled"]);
                    var jp_page_limits_max_page = new JProperty("max_pages", item["restricted_functions"]["page_limits_max_page"]);

                    var jp_scan_pc_enabled = new JProperty("pc_enabled", item["restricted_functions"]["pc_scan_enabled"]);
                    var jp_scan_email_enabled = new JProperty("email_server_enabled", item["restricted_functions"]["scan_to_email_server_enabled"]);
                    var jp_scan_ftp_enabled = new JProperty("ftp_enabled", item["restricted_functions"]["scan_to_ftp_enabled"]);
                    var jp_scan_http_enabled = new JProperty("http_enabled", item["restricted_functions"]["scan_to_http_enabled"]);
                    var jp_scan_network_enabled = new JProperty("network_enabled", item["restricted_functions"]["scan_to_network_enabled"]);
                    var jp_scan_share_point_enabled = new JProperty("share_point_enabled", item["restricted_functions"]["scan_to_share_point_enabled"]);
                    var jp_scan_usb_enabled = new JProperty("usb_enabled", item["restricted_functions"]["scan_to_usb_enabled"]);
                    var jp_scan_ws_enabled = new JProperty("ws_enabled", item["restricted_functions"]["ws_scan_enabled"]);

                    var jp_web_download_enabled = new JProperty("download_enabled", item["restricted_functions"]["web_connected_download_enabled"]);
                    var jp_web_upload_enabled = new JProperty("upload_enabled", item["restricted_functions"]["web_connected_upload_enabled"]);

                    // Resulting layout: restricted_functions holds four flat flags plus fax,
                    // page_limits.print, scan.remote, scan.local and web objects.
                    var newObject = new JObject(
                        jp_group_id,
                        jp_group_name,
                        new JProperty("restricted_functions", new JObject(
                            jp_apps_enabled,
                            jp_copy_enabled,
                            jp_print_enabled,
                            jp_usb_direct_enabled,
                            new JProperty("fax", new JObject(
                                jp_fax_receive_enabled,
                                jp_fax_send_enabled
                                )),
                            new JProperty("page_limits", new JObject(
                                new JProperty("print", new JObject(
                                    jp_page_limits_color_enabled,
                                    jp_page_limits_max_page
                                    ))
                                )),
                            new JProperty("scan", new JObject(
                                new JProperty("remote", new JObject(
                                    jp_scan_pc_enabled,
                                    jp_scan_email_enabled,
                                    jp_scan_ftp_enabled,
                                    jp_scan_http_enabled,
                                    jp_scan_network_enabled,
                                    jp_scan_share_point_enabled,
                                    jp_scan_ws_enabled
                                    )),
                                new JProperty("local", new JObject(
                                    jp_scan_usb_enabled
                                    ))
                                )),
                            new JProperty("web", new JObject(
                                    jp_web_download_enabled,
                                    jp_web_upload_enabled
                                ))
                            ))
                       );

                    newGroupSetting.Add(newObject);
                }
            }

            return destinationJsonJObject;
        }

        // "$.settings.administrator.solutions.solutions_application_entry.{{solutions_application_id}}.url"のenum検証で`url`が`未入力`だとNGになるので空なら削除する処理を追加
        private static JObject RemoveEnumErrorV1ToV2(JObject sourceJsonJObject)
        {
            // Validates the converted tree against the Rev2 schema and, for each enumeration error
            // whose value is an empty string, calls Replace(null) on that token. All other errors
            // are ignored here and left for the final validation in IsValid.
            var destinationJsonJObject = (JObject)sourceJsonJObject.DeepClone();

            // Runs at the end of ConvertV1ToV2, so the paths the validator reports refer to the
            // already rebuilt Rev2 layout.
            string jsonSchemaPath = SettingUtils.GetSchemaPath(null, SchemaDefinition.RevisionNumber.MFP_Rev2);
            JsonSchema schema;
            try
            {
                schema = JsonSchema.FromJsonAsync(System.IO.File.ReadAllText(jsonSchemaPath, System.Text.Encoding.UTF8)).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Logger.Debug(Umbrella.Common.Data.Log.LogCategory.App, "[RemoveEnumErrorV1ToV2] Parse of Schema is failed." + ex.Message);
                // This null makes the later upgrade steps return null as well, so ConvertSetting
                // reports a failed conversion.
                return null;
            }

            var result = schema.Validate(destinationJsonJObject);

            foreach (var resultItem in result)
            {
                // The validator writes paths as "#/a.b"; the JSON path is the part after "#/".
                var errorPath = resultItem.Path.TrimStart('#', '/');
                var targetJObject = destinationJsonJObject.SelectToken("$." + errorPath);
                var path = errorPath.Split('.');
                // targetParent holds the value of the error token itself: Parent is its JProperty,
                // Parent.Parent the owning object, and that object is indexed by the last path
                // segment. Example: for settings.x.url the object that holds url is indexed with
                // "url", which gives that property's string value.
                var targetParent = (string)((JToken)targetJObject.Parent.Parent)[path[path.Length - 1]];

                // Only empty-string enumeration errors are handled, so a non-empty value outside
                // the enumeration still shows up in the final validation.
                if (ValidationErrorKind.NotInEnumeration.Equals(resultItem.Kind) && "".Equals(targetParent))
                {
                    targetJObject.Replace(null);
                }
            }

            return destinationJsonJObject;
        }

        /// <summary>
        /// Reads attributes.setting_version as a string; a document without attributes makes the
        /// second indexer throw.
        /// </summary>
        private static string GetSettingVersion(JObject jObject)
        {
            return (string)jObject["attributes"]["setting_version"];
        }

        /// <summary>
        /// Replaces attributes.setting_version by removing its property and appending a new one, so
        /// it moves to the end of attributes. The property must already exist because Parent is
        /// read from the selected token. Returns 0 on every path that completes.
        /// </summary>
        public static int SetSettingVersion(JObject jObject, string value)
        {
            jObject.SelectToken("$.attributes.setting_version").Parent.Remove();

            ((JObject)jObject.SelectToken("$.attributes")).Add(new JProperty("setting_version", value));

            return 0;
        }

        /// <summary>
        /// This value decides which upgrade blocks in Convert run; the stored token must convert to
        /// int.
        /// </summary>
        private static int GetSchemaRevision(JObject jObject)
        {
            return (int)jObject["attributes"]["schema_revision"];
        }

        /// <summary>
        /// Mutates jObject in place instead of cloning it. schema_revision must already exist, and
        /// the re-added property lands at the end of attributes. Returns 0 on every path that
        /// completes.
        /// </summary>
        private static int SetSchemaRevision(JObject jObject, int value)
        {
            jObject.SelectToken("$.attributes.schema_revision").Parent.Remove();

            ((JObject)jObject.SelectToken("$.attributes")).Add(new JProperty("schema_revision", value));

            return 0;
        }

        /// <summary>
        /// Deletes the property at a dotted path on a copy, then prunes ancestors left empty. It
        /// walks the prefixes from deepest upward, stops at the first one that is missing or still
        /// has content, and never removes the root because the loop ends before the one-segment
        /// prefix "$". Example: removing $.a.b.c where b held only c removes c, then b, then checks
        /// a. A path that selects nothing returns the unchanged copy.
        /// </summary>
        private static JObject Remove(JObject sourceJsonJObject, string targetJsonPath)
        {
            JObject destinationJsonJObject = (JObject)sourceJsonJObject.DeepClone();

            var item = destinationJsonJObject.SelectToken(targetJsonPath);
            if (null == item)
            {
                return destinationJsonJObject;
            }

            string[] jsonPath = targetJsonPath.Split('.');
            List<string> jsonPathList = new List<string>();
            for (int i = 0; i < jsonPath.Length; ++i)
            {
                jsonPathList.Add(jsonPath[i]);
            }

            // Parent is the JProperty that holds the value, so the key and its value are removed
            // together.
            destinationJsonJObject.SelectToken(targetJsonPath).Parent.Remove();

            for (int i = jsonPathList.Count - 1; 0 < i; --i)
            {
                string path = string.Join(".", jsonPathList.ToArray(), 0, i);
                var node = destinationJsonJObject.SelectToken(path);

                // HasValues is false for empty objects and arrays, which are the nodes that get
                // pruned.
                if ((null == node) || node.HasValues)
                {
                    break;
                }

                node.Parent.Remove();
            }

            return destinationJsonJObject;
        }

        /// <summary>
        /// Relocates the token at sourceJsonPath to destinationJsonPath on a copy: it captures the
        /// value, deletes it with Remove (which prunes emptied parents), then walks the destination
        /// path and attaches the value at the last segment. A missing source or identical paths
        /// return the copy unchanged.
        /// </summary>
        private static JObject Move(JObject sourceJsonJObject, string sourceJsonPath, string destinationJsonPath)
        {
            JObject destinationJsonJObject = (JObject)sourceJsonJObject.DeepClone();

            var sourceJsonJToken = destinationJsonJObject.SelectToken(sourceJsonPath);
            if (null == sourceJsonJToken)
            {
                return destinationJsonJObject;
            }

            if (sourceJsonPath.Equals(destinationJsonPath))
            {
                return destinationJsonJObject;
            }

            string[] destinationPaths = destinationJsonPath.Split('.');
            List<string> destinationPathsList = new List<string>();
            JToken sourceJObject;

            for (int i = 0; i < destinationPaths.Length; ++i)
            {
                destinationPathsList.Add(destinationPaths[i]);
            }

            // Captured before Remove swaps in a new clone, so the value comes from the previous
            // tree.
            sourceJObject = destinationJsonJObject.SelectToken(sourceJsonPath);
            destinationJsonJObject = Remove(destinationJsonJObject, sourceJsonPath);

            // Starts at 1 so the first prefix is "$", the root; step i makes sure segment i exists
            // under the prefix built from the first i segments. Example: for $.a.b.c with none
            // present, a and b are added as empty objects and c receives the value.
            for (int i = 1; i < destinationPathsList.Count; ++i)
            {
                string path = string.Join(".", destinationPathsList.ToArray(), 0, i);
                var node = (JObject)destinationJsonJObject.SelectToken(path);
                string destinationPath = destinationPathsList[i];

                // Segments that already exist are reused, which also rebuilds any ancestor that
                // Remove pruned when source and destination share a branch.
                if (null == (JObject)destinationJsonJObject.SelectToken(path + "." + destinationPath))
                {
                    if (i != destinationPathsList.Count - 1)
                    {
                        node.Add(destinationPath, new JObject());
                    }
                    else
                    {
                        node.Add(destinationPath, sourceJObject);
                    }
                }
            }

            return destinationJsonJObject;
        }

        /// <summary>
        /// Determine that the JSON schema validation.
        /// </summary>
        /// <param name="jObject">JSON Object</param>
        /// <param name="version">Schema version</param>
        /// <returns>Error messages; empty on validation success</returns>
        private static IList<string> IsValid(JObject jObject, int version)
        {
            // Maps each of the four revisions to its schema file path; any other version returns
            // one message without running validation.
            IList<string> errorMessages = new List<string>();

            int schemaLatest = 4;
            string jsonSchemaPath;

            if (version == (int)SchemaDefinition.RevisionNumber.MFP_Rev1)
            {
                jsonSchemaPath = SettingUtils.GetSchemaPath(null, SchemaDefinition.RevisionNumber.MFP_Rev1);
            }
            else if (version == (int)SchemaDefinition.RevisionNumber.MFP_Rev2)
            {
                jsonSchemaPath = SettingUtils.GetSchemaPath(null, SchemaDefinition.RevisionNumber.MFP_Rev2);
            }
            else if (version == (int)SchemaDefinition.RevisionNumber.MFP_Rev3)
            {
                jsonSchemaPath = SettingUtils.GetSchemaPath(null, SchemaDefinition.RevisionNumber.MFP_Rev3);
            }
            else if (version == (int)SchemaDefinition.RevisionNumber.MFP_Rev4)
            {
                jsonSchemaPath = SettingUtils.GetSchemaPath(null, SchemaDefinition.RevisionNumber.MFP_Rev4);
            }
            else
            {
                errorMessages.Add("The latest version of the schema is " + schemaLatest.ToString() + ".");
                return errorMessages;
            }

            JsonSchema schema;
            try
            {
                // The schema file is read and parsed synchronously on each call; a read or parse
                // failure is logged and reported as a single message.
                schema = JsonSchema.FromJsonAsync(System.IO.File.ReadAllText(jsonSchemaPath, System.Text.Encoding.UTF8)).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Logger.Debug(Umbrella.Common.Data.Log.LogCategory.App, "[RemoveEnumErrorV1ToV2] Parse of Schema is failed." + ex.Message);
                errorMessages.Add("Parse of Schema is failed.");
                return errorMessages;
            }
            // The validator's messages replace the list created above, so the list is empty when
            // the object is valid.
            errorMessages = schema.Validate(jObject).Select(error => error.ToString()).ToList();
            // The console lines are only informational; callers judge success from the returned
            // list alone.
            var isValid = errorMessages.Count == 0;

            if (!isValid)
            {
                Console.WriteLine("Convert State: The exported data has an invalid part(s) to the schema.");
                Console.WriteLine("Convert State: Please correct the data before applying.");
            }

            return errorMessages;
        }
    }
}
