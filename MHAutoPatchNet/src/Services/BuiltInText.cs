/*
 * Holds a fixed table of interface strings in Thai, English and Chinese, keyed by short
 * identifiers, and returns one language's version on request. The table is built once when the
 * class is first used and is only read afterwards. Get picks the tuple slot from a language code,
 * falls back to English for any code it does not recognise, and returns the key itself when the
 * key has no entry. Some strings carry composite-format placeholders such as {0} and {1}, and
 * embedded \n line breaks, which are left in the returned text for the caller to use.
 */
using System.Collections.Generic;

namespace MHAutoPatchNet.Services
{
    // Built-in Thai / English / Chinese strings looked up by key; an unknown key is returned as it is.
    static class BuiltInText
    {
        /// <summary>
        /// Key-to-translations table built with an index initializer, which assigns each entry
        /// through the indexer. A key written twice therefore does not throw; the later tuple
        /// replaces the earlier one. Keys use the default string comparer, so lookups are
        /// case-sensitive: "CloneTitle" matches but "clonetitle" does not. In every entry the three
        /// strings carry the same placeholders. For example, RepairDone uses {0} and {1} in Thai,
        /// English and Chinese, so one set of format arguments fits whichever language is returned.
        /// readonly stops the field from being reassigned, but it does not freeze the dictionary's
        /// contents.
        /// </summary>
        static readonly Dictionary<string, (string th, string en, string cn)> Texts = new()
        {
            ["AccessConnecting"]      = ("กำลังเชื่อมต่อเซิร์ฟเวอร์...", "Connecting to server...", "正在连接服务器..."),
            ["CloneTitle"]            = ("สร้างชุดเกมเพิ่ม", "Clone Game", "复制游戏"),
            ["CloneIntro"]            = ("คัดลอกโฟลเดอร์เกมไว้เปิดเล่นหลายจอ แต่ละชุดอัปเดตแพตช์ของตัวเอง", "Copy the game folder to play in several windows. Each copy updates itself.", "复制游戏文件夹即可多开游戏，每个副本独立更新补丁。"),
            ["CloneWhere"]            = ("ที่เก็บชุดใหม่", "Save copies to", "副本保存位置"),
            ["CloneSamePlace"]        = ("ที่เดียวกับเกม", "Same folder as the game", "与游戏相同的位置"),
            ["CloneOtherPlace"]       = ("เลือกโฟลเดอร์อื่น", "Another folder", "其他文件夹"),
            ["CloneBrowse"]           = ("เลือก...", "Browse...", "浏览..."),
            ["CloneBrowseTitle"]      = ("เลือกโฟลเดอร์ที่จะเก็บชุดเกมใหม่", "Choose where to put the game copies", "选择游戏副本的保存位置"),
            ["CloneCount"]            = ("จำนวนชุด", "Copies", "副本数量"),
            ["CloneCountMax"]         = ("(สูงสุด {0} ชุดต่อครั้ง)", "(up to {0} at a time)", "（每次最多 {0} 个）"),
            ["CloneShortcut"]         = ("สร้าง shortcut บน Desktop", "Create desktop shortcuts", "在桌面创建快捷方式"),
            ["CloneWillCreate"]       = ("จะสร้าง: {0}", "Will create: {0}", "将创建：{0}"),
            ["CloneExisting"]         = ("มีอยู่แล้วในโฟลเดอร์นี้: {0}", "Already in this folder: {0}", "此文件夹中已有：{0}"),
            ["CloneSpace"]            = ("ต้องใช้ {0} · ว่าง {1}", "Needs {0} · Free {1}", "需要 {0} · 可用 {1}"),
            ["CloneNoSpace"]          = ("พื้นที่ดิสก์ไม่พอ", "Not enough disk space", "磁盘空间不足"),
            ["CloneScanning"]         = ("กำลังคำนวณขนาด...", "Calculating size...", "正在计算大小..."),
            ["CloneNoDest"]           = ("ยังไม่ได้เลือกโฟลเดอร์", "No folder chosen yet", "尚未选择文件夹"),
            ["CloneBadDest"]          = ("เก็บไว้ในโฟลเดอร์เกมไม่ได้ เลือกโฟลเดอร์อื่น", "Copies can't go inside the game folder. Choose another one.", "不能保存在游戏文件夹内，请选择其他文件夹。"),
            ["CloneReady"]            = ("พร้อมคัดลอก", "Ready to copy", "准备复制"),
            ["CloneStart"]            = ("เริ่มคัดลอก", "Start", "开始复制"),
            ["CloneCancel"]           = ("ยกเลิก", "Cancel", "取消"),
            ["CloneClose"]            = ("ปิด", "Close", "关闭"),
            ["CloneOpenFolder"]       = ("เปิดโฟลเดอร์", "Open folder", "打开文件夹"),
            ["CloneCopying"]          = ("กำลังคัดลอก {0} ({1}/{2})", "Copying {0} ({1}/{2})", "正在复制 {0}（{1}/{2}）"),
            ["CloneRemaining"]        = ("เหลือ {0}", "{0} left", "剩余 {0}"),
            ["CloneCancelling"]       = ("กำลังยกเลิก...", "Cancelling...", "正在取消..."),
            ["CloneConfirmCancel"]    = ("ยกเลิกการคัดลอก?\nชุดที่ยังคัดลอกไม่เสร็จจะถูกลบ", "Cancel copying?\nThe unfinished copy will be deleted.", "要取消复制吗？\n未完成的副本将被删除。"),
            ["CloneDone"]             = ("คัดลอกเสร็จ: {0}", "Done: {0}", "复制完成：{0}"),
            ["CloneDoneShortcuts"]    = ("สร้าง shortcut บน Desktop แล้ว", "Desktop shortcuts created", "已在桌面创建快捷方式"),
            ["CloneCancelled"]        = ("ยกเลิกแล้ว", "Cancelled", "已取消"),
            ["CloneFinished"]         = ("เสร็จแล้ว: {0}", "Finished: {0}", "已完成：{0}"),
            ["CloneFailed"]           = ("คัดลอกไม่สำเร็จ: {0}", "Copy failed: {0}", "复制失败：{0}"),
            ["CloneFileLocked"]       = ("ไฟล์ถูกโปรแกรมอื่นใช้งานอยู่: {0}", "File is in use by another program: {0}", "文件正被其他程序使用：{0}"),
            ["CloneGameRunning"]      = ("กรุณาปิดเกมที่เปิดจากโฟลเดอร์นี้ก่อน", "Close the game running from this folder first.", "请先关闭从此文件夹运行的游戏。"),
            ["TipRepatch"]            = ("ตรวจไฟล์เกมทั้งหมด แล้วโหลดใหม่เฉพาะไฟล์ที่เสียหรือหายไป\nใช้เมื่อเกมเปิดไม่ได้ ไฟล์เสีย หรือเล่นแล้วมีปัญหา", "Check every game file and re-download only the missing or damaged ones.\nUse it if the game won't start or its files are damaged.", "检查所有游戏文件，只重新下载缺失或损坏的文件。\n游戏无法启动、文件损坏或运行异常时使用。"),
            ["ConfirmRepair"]         = ("ตรวจและซ่อมไฟล์เกมตอนนี้ไหม?\nLauncher จะตรวจไฟล์ทั้งหมด แล้วโหลดใหม่เฉพาะไฟล์ที่เสียหรือหายไป", "Check and repair the game files now?\nThe launcher checks every file and downloads only the missing or damaged ones.", "现在检查并修复游戏文件吗？\n启动器会检查所有文件，只重新下载缺失或损坏的文件。"),
            ["RepairTitle"]           = ("ตรวจซ่อมไฟล์เกม", "Repair game files", "修复游戏文件"),
            ["RepairVerifying"]       = ("กำลังตรวจไฟล์เกม...", "Checking game files...", "正在检查游戏文件..."),
            ["PhaseVerify"]           = ("ตรวจไฟล์", "VERIFY", "检查"),
            ["RepairClean"]           = ("ตรวจแล้ว {0} ไฟล์ · ไม่มีไฟล์เสีย", "Checked {0} files · nothing to repair", "已检查 {0} 个文件 · 无需修复"),
            ["RepairDone"]            = ("ตรวจแล้ว {0} ไฟล์ · ซ่อม {1} ไฟล์", "Checked {0} files · repaired {1}", "已检查 {0} 个文件 · 已修复 {1} 个"),
            ["PatchFileLocked"]       = ("ไฟล์ถูกใช้อยู่ ปิดแล้วเปิดใหม่: {0}", "File in use, please reopen: {0}", "文件被占用，请重新打开：{0}"),
            ["RepairFailed"]          = ("ซ่อมไม่สำเร็จ {0} ไฟล์ (เช่น {1}) — กด REPATCH อีกครั้ง", "{0} file(s) could not be repaired (e.g. {1}) — press REPATCH again", "{0} 个文件修复失败（例如 {1}）— 请再按一次 REPATCH"),
            ["TipClone"]              = ("คัดลอกโฟลเดอร์เกมเป็นชุดใหม่ (#1, #2, ...)\nไว้เปิดเล่นหลายจอพร้อมกัน แต่ละชุดอัปเดตแพตช์ของตัวเอง", "Copy the game folder into new sets (#1, #2, ...)\nto play in several windows at once. Each copy updates itself.", "将游戏文件夹复制为新的副本（#1、#2……）\n用于多开游戏，每个副本独立更新补丁。"),
            ["TipBusy"]               = ("รอให้ตรวจอัปเดตเสร็จก่อน", "Wait for the update check to finish.", "请等待更新检查完成。"),
            ["TipCloneNeedsUpdate"]   = ("ต้องอัปเดตเกมให้สำเร็จก่อน", "The game has to be up to date first.", "请先完成游戏更新。"),
            ["TipFixEac"]             = ("แก้ปัญหา Easy Anti-Cheat เมื่อเกมยังขึ้น error 30005 หรือ 20006 แม้รีสตาร์ทเครื่องแล้ว\nปิดเกมของโฟลเดอร์นี้ ติดตั้ง EAC ใหม่ และส่งรายงานให้แอดมิน", "Repair Easy Anti-Cheat when the game still shows error 30005 or 20006 after a restart.\nCloses this folder's game, reinstalls EAC and sends a report to the admin.", "重启后游戏仍出现 Easy Anti-Cheat 错误 30005 或 20006 时使用。\n关闭此文件夹的游戏、重新安装 EAC，并把报告发送给管理员。"),
            ["FixEacTitle"]           = ("แก้ไข Easy Anti-Cheat", "Fix Easy Anti-Cheat", "修复 Easy Anti-Cheat"),
            ["FixEacIntro"]           = ("ใช้เมื่อเกมยังขึ้น error ของ Easy Anti-Cheat แม้รีสตาร์ทเครื่องแล้ว เช่น 30005 (EAC unload timeout / CreateService failed with 1072) หรือ 20006 (StartService failed: 1053)", "For an Easy Anti-Cheat error that is still there after a restart, such as 30005 (EAC unload timeout / CreateService failed with 1072) or 20006 (StartService failed: 1053).", "用于重启电脑后仍出现的 Easy Anti-Cheat 错误，例如 30005（EAC unload timeout / CreateService failed with 1072）或 20006（StartService failed: 1053）。"),
            ["FixEacWhat"]            = ("Launcher จะทำดังนี้", "What the launcher does", "启动器将执行以下操作"),
            ["FixEacStep1"]           = ("ปิดเกมที่เปิดจากโฟลเดอร์นี้ และ Easy Anti-Cheat", "Close the game started from this folder, and Easy Anti-Cheat", "关闭从此文件夹启动的游戏和 Easy Anti-Cheat"),
            ["FixEacStep2"]           = ("บันทึกรายงานไว้ส่งแอดมิน (EAC_Report.zip ในโฟลเดอร์เกม)", "Save a report for the admin (EAC_Report.zip in the game folder)", "保存报告给管理员（游戏文件夹中的 EAC_Report.zip）"),
            ["FixEacStep2Send"]       = ("ส่งรายงาน", "Send a report", "发送报告"),
            ["FixEacStep3"]           = ("ลบ Easy Anti-Cheat ออกทั้งหมด แล้วติดตั้งใหม่จากไฟล์ของเกม", "Remove Easy Anti-Cheat completely and install it again from the game's setup", "彻底卸载 Easy Anti-Cheat，再用游戏自带的安装程序重新安装"),
            ["FixEacStep4"]           = ("ตรวจว่าต้องรีสตาร์ทเครื่องหรือไม่", "Check whether the PC needs a restart", "检查电脑是否需要重启"),
            ["FixEacSending"]         = ("กำลังส่งรายงานให้ Dev... ห้ามปิดหน้าต่างนี้", "Sending the report to the developers... please keep this window open", "正在把报告发送给开发团队……请不要关闭此窗口"),
            ["FixEacSent"]            = ("ส่งรายงานให้ Dev เรียบร้อยแล้ว ถ้ายังเข้าเกมไม่ได้ แจ้งแอดมินได้เลย", "The report has been sent to the developers. If the game still does not start, contact the admin.", "报告已发送给开发团队。如果游戏仍无法启动，请联系管理员。"),
            ["FixEacSendFailed"]      = ("ส่งรายงานไม่สำเร็จ ({0})\nส่งไฟล์ {1} ในโฟลเดอร์เกมให้แอดมินเอง", "The report could not be sent ({0}).\nSend {1} from the game folder to the admin yourself.", "报告发送失败（{0}）。\n请自行把游戏文件夹中的 {1} 发送给管理员。"),
            ["FixEacNote"]            = ("ปิดเฉพาะเกมที่เปิดจากโฟลเดอร์นี้ เกมจากโฟลเดอร์อื่น (เช่นชุด clone) ยังเปิดต่อได้ แต่ระหว่างที่ยังเปิดอยู่จะไม่ติดตั้ง Easy Anti-Cheat ใหม่ ใช้เวลาประมาณ 1–2 นาที และจะถามก่อนรีสตาร์ทเครื่องเฉพาะเมื่อ Windows ยังต้องการ", "Only the game started from this folder is closed. Game windows from other folders (clones, say) stay open, but while any of them is open Easy Anti-Cheat is left as it is. It takes a minute or two, and a restart is asked for only if Windows still needs one.", "只关闭从此文件夹启动的游戏。其他文件夹（例如多开副本）的游戏窗口会保持打开，但只要它们还开着，就不会重新安装 Easy Anti-Cheat。大约需要 1–2 分钟，只有在 Windows 仍需要时才会询问是否重启。"),
            ["FixEacReadyToStart"]    = ("พร้อมเริ่ม", "Ready", "准备就绪"),
            ["FixEacStart"]           = ("เริ่มแก้ไข", "Start fix", "开始修复"),
            ["FixEacClose"]           = ("ปิด", "Close", "关闭"),
            ["FixEacLater"]           = ("ไว้ทีหลัง", "Later", "稍后"),
            ["FixEacWorking"]         = ("กำลังทำงาน... ห้ามปิดหน้าต่างนี้", "Working... please keep this window open", "正在处理……请不要关闭此窗口"),
            ["FixEacElapsed"]         = ("ผ่านไป {0}", "{0} elapsed", "已用时 {0}"),
            ["FixEacBusyClose"]       = ("กำลังแก้ไขอยู่ รอให้เสร็จก่อน\nถ้าหยุดกลางทาง เครื่องอาจไม่มี Easy Anti-Cheat เหลืออยู่", "The fix is still running. Wait for it to finish:\nstopping halfway could leave the PC without Easy Anti-Cheat.", "修复仍在进行中，请等待完成。\n中途停止可能导致电脑上没有 Easy Anti-Cheat。"),
            ["FixEacFailed"]          = ("เกิดข้อผิดพลาด: {0}", "Something went wrong: {0}", "出错：{0}"),
            ["FixEacFixed"]           = ("Easy Anti-Cheat ใช้งานได้แล้ว — ไม่ต้องรีสตาร์ทเครื่อง\nเริ่มเกมได้ตามปกติ", "Easy Anti-Cheat works again — no restart needed.\nStart the game as usual.", "Easy Anti-Cheat 已恢复正常，无需重启。\n可以像平常一样开始游戏。"),
            ["FixEacSendReport"]      = ("ถ้ายังเข้าเกมไม่ได้ ส่งไฟล์ {0} ในโฟลเดอร์เกมให้แอดมิน", "If the game still does not start, send {0} from the game folder to the admin.", "如果游戏仍无法启动，请把游戏文件夹中的 {0} 发送给管理员。"),
            ["FixEacStillHeld"]       = ("Windows ยังค้าง Easy Anti-Cheat ของเกมครั้งก่อน ต้องรีสตาร์ทถึงจะหลุด", "Windows still holds Easy Anti-Cheat from the last game, and only a restart lets it go.", "Windows 仍占用着上次游戏的 Easy Anti-Cheat，只有重启才能释放。"),
            ["FixEacInstallFailed"]   = ("ติดตั้ง Easy Anti-Cheat ใหม่ไม่สำเร็จ (error {0})", "Easy Anti-Cheat could not be installed again (error {0}).", "Easy Anti-Cheat 重新安装失败（错误 {0}）。"),
            ["FixEacSetupCannotStart"] = ("ข้ามการติดตั้งใหม่: ตัวติดตั้ง Easy Anti-Cheat เปิดไม่ได้บนเครื่องนี้ (error {0}) ไม่ได้เปลี่ยนแปลงอะไร", "Reinstall skipped: the Easy Anti-Cheat setup cannot start on this PC (error {0}). Nothing was changed.", "已跳过重新安装：Easy Anti-Cheat 安装程序无法在此电脑上启动（错误 {0}），未做任何更改。"),
            ["FixEacOthersOpen"]      = ("ปิดเกมของโฟลเดอร์นี้แล้ว แต่ยังมีเกมจากโฟลเดอร์อื่นเปิดอยู่ {0} จอ จึงไม่ได้ติดตั้ง Easy Anti-Cheat ใหม่ (จะทำให้จอเหล่านั้นปิดไปด้วย)\nเปิดเกมจากโฟลเดอร์นี้อีกครั้ง ถ้ายังเข้าไม่ได้ ให้ปิดเกมทุกจอแล้วกด FIX EAC อีกครั้ง", "The game from this folder was closed. Game windows from other folders are still open: {0}, so Easy Anti-Cheat was NOT reinstalled — that would close them too.\nStart the game from this folder again. If it still does not start, close EVERY game window, then press FIX EAC again.", "已关闭此文件夹的游戏。其他文件夹的游戏窗口仍有 {0} 个开着，因此没有重新安装 Easy Anti-Cheat（否则它们也会被关闭）。\n请重新从此文件夹启动游戏。如果仍无法启动，请关闭所有游戏窗口，然后再按一次 FIX EAC。"),
            ["FixEacOthersUnknown"]   = ("ตรวจไม่ได้ว่าเกมที่เปิดอยู่มาจากโฟลเดอร์ไหน จึงไม่ได้ปิดเกมและไม่ได้แตะ Easy Anti-Cheat\nปิดเกมทุกจอเอง แล้วกด FIX EAC อีกครั้ง", "Could not check which folder the open game windows come from, so they and Easy Anti-Cheat were left as they are.\nClose every game window yourself, then press FIX EAC again.", "无法确认已打开的游戏窗口来自哪个文件夹，因此没有关闭它们，也没有改动 Easy Anti-Cheat。\n请自行关闭所有游戏窗口，然后再按一次 FIX EAC。"),
            ["FixEacOtherFinished"]   = ("FIX EAC ทำงานเสร็จแล้ว (ผล: {0})", "Fix EAC has finished (result: {0}).", "Fix EAC 已完成（结果：{0}）。"),
            ["FixEacStartGame"]       = ("เปิดเกมได้ตามปกติ ถ้ายังเข้าไม่ได้ แจ้งแอดมิน", "Start the game as usual. If it still does not start, contact the admin.", "可以像平常一样开始游戏。如果仍无法启动，请联系管理员。"),
            ["FixEacMustRestart"]     = ("ต้องรีสตาร์ทเครื่อง 1 ครั้ง แล้วเปิดเกมตามปกติ", "The PC must restart once. After that, start the game as usual.", "电脑需要重启一次，之后像平常一样开始游戏。"),
            ["FixEacRestartNow"]      = ("รีสตาร์ทตอนนี้", "Restart now", "立即重启"),
            ["FixEacShowReport"]      = ("เปิดดูรายงาน", "Show report", "查看报告"),
            ["FixEacRestartMessage"]  = ("กำลังรีสตาร์ทเพื่อแก้ไข Easy Anti-Cheat ให้เสร็จ", "Restarting to finish the Easy Anti-Cheat fix", "正在重启以完成 Easy Anti-Cheat 修复"),
            ["FixEacRestarting"]      = ("เครื่องจะรีสตาร์ทใน 5 วินาที...", "The PC restarts in 5 seconds...", "电脑将在 5 秒后重启……"),
            ["FixEacRestartFailed"]   = ("สั่งรีสตาร์ทไม่ได้ (error {0}) กรุณารีสตาร์ทเครื่องเอง", "Could not restart the PC (error {0}). Please restart it yourself.", "无法重启电脑（错误 {0}），请手动重启。"),
            ["FixEacStatusFixed"]     = ("แก้ไข EAC เสร็จแล้ว เริ่มเกมได้เลย", "EAC fixed — you can start the game", "EAC 已修复，可以开始游戏"),
            ["FixEacStatusRestart"]   = ("รีสตาร์ทเครื่องก่อนเริ่มเกม (Fix EAC)", "Restart the PC before starting the game (Fix EAC)", "开始游戏前请先重启电脑（Fix EAC）"),
            ["FixEacStatusDone"]      = ("FIX EAC ทำงานเสร็จแล้ว", "Fix EAC has finished", "Fix EAC 已完成"),
            ["FixEacStatusOthers"]    = ("ไม่ได้ติดตั้ง EAC ใหม่: ยังมีเกมจากโฟลเดอร์อื่นเปิดอยู่ (Fix EAC)", "EAC not reinstalled: game windows from other folders are open (Fix EAC)", "未重新安装 EAC：其他文件夹的游戏窗口仍开着（Fix EAC）"),
            ["FixEacNoSetup"]         = ("ไม่พบตัวติดตั้ง Easy Anti-Cheat ในโฟลเดอร์เกม:\n{0}\nกด REPATCH เพื่อซ่อมไฟล์เกมก่อน", "The Easy Anti-Cheat setup is missing from the game folder:\n{0}\nPress REPATCH to repair the game files first.", "游戏文件夹中缺少 Easy Anti-Cheat 安装程序：\n{0}\n请先按 REPATCH 修复游戏文件。"),
            ["GameRunningWait"]       = ("กรุณาปิดเกมก่อน ระบบจะอัปเดตต่อเองเมื่อปิดเกม", "Please close the game first. The update continues once it is closed.", "请先关闭游戏，关闭后将自动继续更新。"),
            ["MtnDefault"]            = ("เซิร์ฟเวอร์กำลังปิดปรับปรุง", "The server is under maintenance", "服务器正在维护中"),
            ["MtnGm"]                 = ("ปิดปรับปรุงอยู่ · IP นี้เข้าเกมได้ (GM)", "Maintenance is on · this IP may play (GM)", "维护中 · 此 IP 可以进入游戏（GM）"),
            ["MtnPatchHeld"]          = ("รอเปิดเซิร์ฟเวอร์", "Waiting for server", "等待开服"),
            ["MtnRepatch"]            = ("เซิร์ฟเวอร์กำลังปิดปรับปรุง ยังโหลดแพตช์ไม่ได้\nเมื่อเปิดเซิร์ฟเวอร์ launcher จะอัปเดตให้เอง", "The server is under maintenance, so patches can't be downloaded yet.\nThe launcher updates by itself when it opens.", "服务器正在维护中，暂时无法下载补丁。\n开服后启动器会自动更新。"),
            ["TipMtn"]                = ("เซิร์ฟเวอร์กำลังปิดปรับปรุง\nเมื่อเปิดเซิร์ฟเวอร์ launcher จะอัปเดตแพตช์แล้วเปิดปุ่มให้เอง (เช็กทุก 1 นาที)", "The server is under maintenance.\nWhen it opens, the launcher updates and the button comes back by itself (checked every minute).", "服务器正在维护中。\n开服后启动器会自动更新补丁并恢复按钮（每分钟检查一次）。"),
            ["UpdateOffStatus"]       = ("ปิดอัปแพตช์อยู่ ({0})", "Patching off ({0})", "已关闭补丁更新（{0}）"),
            ["UpdateOffRepatch"]      = ("ปิดอัปแพตช์อยู่ด้วยไฟล์ {0}\nลบไฟล์หรือแก้บรรทัดที่ 2 เป็น 1 ก่อนกด REPATCH", "Patching is turned off by {0}.\nDelete the file or set its 2nd line to 1, then press REPATCH.", "补丁更新已被 {0} 关闭。\n请删除该文件或将第 2 行改为 1，然后再按 REPATCH。"),
        };

        /// <summary>
        /// On a hit, the code upper-cases lang with the invariant culture, so any casing of the
        /// code selects the same slot. "th" and "Th" both give Thai, and "cn" gives Chinese. Every
        /// other value, including "EN", "ZH" and the empty string, gives English. For example,
        /// Get("CloneCount", "fr") returns "Copies". On a miss, the key comes back unchanged:
        /// Get("NoSuchKey", "TH") returns "NoSuchKey". lang is only read after a hit, so a null
        /// lang throws only for known keys. A null key throws from TryGetValue.
        /// </summary>
        public static string Get(string key, string lang) =>
            Texts.TryGetValue(key, out var t) ? lang.ToUpperInvariant() switch { "TH" => t.th, "CN" => t.cn, _ => t.en } : key;
    }
}
