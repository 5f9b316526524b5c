/*
 * Applies a staged update. On load, a worker thread copies every file under the TempUpdate folder
 * next to the executable into the matching place in the application folder, and advances the
 * progress bar on the UI thread after each file. Once all copies succeed, it deletes the staging
 * folder, starts PTMS.exe from the application folder and exits. An exception stops the sequence
 * and is appended to a daily log, and the window stays open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace ProgSynchroHand
{
    public class FrmSynchro : Form
    {
        private System.Windows.Forms.Label lbTile;
        private System.Windows.Forms.ProgressBar progressBarEx1;
        private System.Windows.Forms.Label lbMsg;
        private string[] argumers = null; 
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Lets showProgressBar call itself again through Control.Invoke when it runs off the UI
        /// thread.
        /// </summary>
        private delegate void showInfoCallback(int step);

        public FrmSynchro()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="args">参数数组</param>
        public FrmSynchro(string[] args)
        {
            InitializeComponent();
            argumers = args;
        }

        /// <summary>
        /// 加载
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!this.DesignMode)
            {
                // Copying and the per-file sleeps run off the UI thread, so the window can still
                // paint; the thread is a foreground thread by default.
                Thread worker = new Thread(new ThreadStart(updataPtmsDll));
                worker.Start();
            }
        }

        private void updataPtmsDll()
        {
            //要启动的进程名
            string ProcessName = "PTMS.exe";
            //指明要复制的文件所在的目录
            string strfileDir = Path.Combine(Application.StartupPath, "TempUpdate");
           
            if (!this.DesignMode)
            {
                try
                {
                    if (!Directory.Exists(strfileDir))
                        return;

                    Cursor.Current = Cursors.WaitCursor;

                    DirectoryInfo dirinfo = new DirectoryInfo(strfileDir);
                    FileInfo[] FileInfos = dirinfo.GetFiles("*", SearchOption.AllDirectories);

                    // The step is divided with integers: 3 files give 33 each, so the bar ends at
                    // 99, and more than 100 files give 0.
                    int step = 100;
                    if (FileInfos.Length > 0)
                        step = (100 / FileInfos.Length);

                    for (int i = 0; i < FileInfos.Length; i++)
                    {
                        //等待2秒
                        System.Threading.Thread.Sleep(2000);

                        FileInfo newFile = FileInfos[i];
                        // Existing files in the application folder are overwritten.
                        // A file in a staged subfolder goes to the same subfolder of the application folder.
                        string newPath = Path.Combine(Application.StartupPath, newFile.FullName.Substring(dirinfo.FullName.Length + 1));
                        // Creates any missing subfolder first, since CopyTo does not create
                        // folders.
                        Directory.CreateDirectory(Path.GetDirectoryName(newPath));
                        newFile.CopyTo(newPath, true);
                        showProgressBar(step);
                    }

                    // The staging folder is removed only after every copy has succeeded, so a
                    // failed run leaves it in place.
                    if (Directory.Exists(strfileDir))
                        Directory.Delete(strfileDir, true);


                    //复制文件完成后启动PTMS程序
                    Process process = new Process();//创建对象process
                    string startProcessName = Path.Combine(Application.StartupPath, ProcessName);
                    process.StartInfo.FileName = startProcessName;//赋值属性   
                    process.StartInfo.CreateNoWindow = false;//赋值属性
                    process.Start();//启动进程

                    //退出更新进程
                    Application.Exit();
                }
                catch (Exception ex)
                {
                    // Application.Exit is not reached on this path, so the update window remains
                    // open.
                    writeLog("同步并启动OnlineUpdate过程中出现错误:" + ex.Message);
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                } 
            }
        }
        /// <summary>
        /// 写日志功能
        /// </summary>
        /// <param name="msg">记录信息</param>
        private static void writeLog(string msg)
        {
            // Writes one file per day, named by date and appended to.
            string fileName = Path.Combine(Application.StartupPath, DateTime.Now.ToString("yyyyMMdd") + ".log");
            StreamWriter sw = null;
            // Logging errors are swallowed so the error path cannot throw from the worker thread.
            try
            {
                msg = DateTime.Now.ToString("[yyyy-MM-dd HH:mm:ss]:") + msg;
                sw = new StreamWriter(fileName, true);
                sw.WriteLine(msg);
            }
            catch
            {
            }
            finally
            {
                if (sw != null)
                    sw.Close();
            }
        }

        /// <summary>
        /// 显示进度条
        /// </summary>
        /// <param name="step">当前进度值</param> 
        private void showProgressBar(int  step)
        {
            if (this.progressBarEx1.InvokeRequired)
            {
                showInfoCallback call = new showInfoCallback(showProgressBar);

                // Invoke blocks until the UI thread applies the step, so the worker waits before
                // the next file.
                this.Invoke(call, step); 
            }
            else
            {
                // Steps add up on the bar, which starts at 0.
                progressBarEx1.Value += step; 
            }

        }
 

        /// <summary>
        /// Releases designer components before the base form cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the title label, the progress bar (default range 0 to 100) and an empty message
        /// label.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmSynchro));
            this.lbTile = new System.Windows.Forms.Label();
            this.progressBarEx1 = new System.Windows.Forms.ProgressBar();
            this.lbMsg = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lbTile
            // 
            this.lbTile.Location = new System.Drawing.Point(141, 23);
            this.lbTile.Name = "lbTile";
            this.lbTile.Size = new System.Drawing.Size(100, 17);
            this.lbTile.TabIndex = 0;
            this.lbTile.Text = "正在执行程序更新";
            // 
            // progressBarEx1
            // 
            this.progressBarEx1.Location = new System.Drawing.Point(27, 55);
            this.progressBarEx1.Name = "progressBarEx1";
            this.progressBarEx1.Size = new System.Drawing.Size(361, 23);
            this.progressBarEx1.TabIndex = 1;
            // 
            // lbMsg
            // 
            this.lbMsg.Location = new System.Drawing.Point(25, 93);
            this.lbMsg.Name = "lbMsg";
            this.lbMsg.Size = new System.Drawing.Size(363, 17);
            this.lbMsg.TabIndex = 2;
            // 
            // FrmSynchro
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(414, 149);
            this.Controls.Add(this.lbMsg);
            this.Controls.Add(this.progressBarEx1);
            this.Controls.Add(this.lbTile);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmSynchro";
            this.Text = "请等待";
            this.ResumeLayout(false);

        }
    }
}
