using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using GallaVia.RenviNix.Connection;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows;
using GallaVia.RenviNix.Model;
using ZenleRa.Globalization;
using System.Runtime.Serialization;

namespace ZenleRa {
    [DataContract]
    public class RecentMessagesManager {
        [DataMember]
        private bool isPrivate;
        private bool active;
        [DataMember]
        private RecentMessages recents;
        /// <summary>
        /// Neither the timer nor the worker is serialized, and the constructor does not run on
        /// deserialization, so Active recreates them when worker is null.
        /// </summary>
        private DispatcherTimer dispatcherTimer;
        private BackgroundWorker worker;

        public RecentMessagesManager(bool isPrivate) {
            this.isPrivate = isPrivate;
            // A new manager counts as active, but polling begins only when Active is called.
            active = true;
            recents = new RecentMessages();
            this.CreateBackgroundWorker();
        }

        /// <summary>
        /// Retonar as Mensagens Recentes.
        /// </summary>
        [DataMember]
        public RecentMessages Recents {
            get { return recents; }
            set { recents = value; }
        }

        /// <summary>
        /// Retorna se o recurso está ativo.
        /// </summary>
        public bool IsActive {
            get { return active; }
        }

        /// <summary>
        /// Retorna se está em modo privativo.
        /// </summary>
        public bool IsPrivate {
            get { return isPrivate; }
        }

        /// <summary>
        /// Cria o Background worker.
        /// </summary>
        private void CreateBackgroundWorker() {
            worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            this.dispatcherTimer = new DispatcherTimer();
            // 28 seconds passes between the end of one refresh and the start of the next, because
            // the timer is stopped while the worker runs.
            this.dispatcherTimer.Interval = new TimeSpan(0, 0, 28);
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
        }

        /// <summary>
        /// Verififca se deve ou não rodar o Background worker.
        /// </summary>
        private void Manage() {
            // Stopping the timer first prevents a tick from starting a second run.
            dispatcherTimer.Stop();
            if(!worker.IsBusy) {
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Ativa a atualização automática das Mensagens Recentes.
        /// </summary>
        public void Active() {
            if(worker == null) {
                CreateBackgroundWorker();
            }
            this.active = true;
            this.Manage();
        }

        /// <summary>
        /// Desativa a atualização automática das Mensagens Recentes.
        /// </summary>
        public void Deactive() {
            // Only stops the timer from being restarted after the current run ends; a timer that
            // is already running can still tick once more.
            this.active = false;
        }

        /// <summary>
        /// Para o Background worker e destroy o objeto.
        /// </summary>
        public void Stop() {
            try {
                if(dispatcherTimer != null)
                    dispatcherTimer.Stop();
                // CancelAsync only sets a flag; DoWork never checks it, so a running request still
                // finishes.
                this.active = false;
                if(worker != null)
                    worker.CancelAsync();
            } catch { }
        }

        /// <summary>
        /// Método é invocado apenas a cada 28 segundos.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void dispatcherTimer_Tick(object sender, EventArgs e) {
            if(!worker.IsBusy) {
                dispatcherTimer.Stop();
                worker.RunWorkerAsync();
            }
            // Prompts WPF to reevaluate command CanExecute, because the recents may have changed.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Executa o serviço de atualização das Mensagens Recentes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void worker_DoWork(object sender, DoWorkEventArgs e) {
            try {
                // Runs on a worker thread and reads the session singleton; an exception is passed
                // to RunWorkerCompleted through e.Error.
                e.Result = ListRecentMessages.List(SystemSession.Instance.User.SecurityData, SelmeviaDictionary.Culture.TwoLetterISOLanguageName, IsPrivate, null);
            } catch(Exception) {
                throw;
            }
        }

        /// <summary>
        /// Executa logo após o service concluir sua atividade.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            // On error, cancellation or null result, the totals are reset to zero while the list
            // is left unchanged.
            if(e.Error == null && !e.Cancelled && e.Result != null) {
                // If Result is not RecentMessages, the cast yields null and the next line throws
                // on the UI thread.
                RecentMessages newRecents = e.Result as RecentMessages;
                this.recents.TotalMessages = newRecents.TotalMessages;
                this.recents.TotalMessagesNotRead = newRecents.TotalMessagesNotRead;
                                
                // Iterates a copy because Remove changes recents.Recents.
                List<RecentMessage> currentRecents = new List<RecentMessage>(recents.Recents);
                // Faz a remoção dos recents desnecessários;
                // Entende-se por recent desnecessáio aquele que a pessoa removeu da conversation ou foi removida.
                foreach(RecentMessage item in currentRecents) {
                    RecentMessage recent = null;
                    try {
                        // SingleOrDefault throws if the server returns the same PersonId twice;
                        // the catch then keeps the local entry.
                        recent = newRecents.Recents.SingleOrDefault(r => r.PersonId == item.PersonId);
                        if(recent == null) {
                            this.recents.Remove(item.PersonId);
                        }
                    } catch { }
                }

                // Faz o update das Mensagens Recentes.
                foreach(var newRecent in newRecents.Recents) {
                    RecentMessage messageRecent = null;
                    try {
                        messageRecent = recents.Recents.DefaultIfEmpty(null).SingleOrDefault(r => r.PersonId == newRecent.PersonId);
                    } catch { }
                    // Caso a Mensagem recente exista.
                    if(messageRecent != null) {
                        // Caso a mensagem seja diferente da mensagem retornada significa que a mensagem foi alterada.
                        // Só então é recarregaada as Mensagens, caso esta janela de Conversa esteja aberta.
                        if(messageRecent.LastMessage != newRecent.LastMessage) {
                            int indexOf = recents.Recents.IndexOf(messageRecent);
                            recents.Recents.RemoveAt(indexOf);
                            recents.Recents.Insert(indexOf, newRecent);
                        }
                    } else {
                        recents.Recents.Add(newRecent);
                    }
                }
            } else {
                this.recents.TotalMessages = 0;
                this.recents.TotalMessagesNotRead = 0;
            }

            // Rescheduling only while active; after Deactive or Stop, this is the last run.
            if(this.active) {
                dispatcherTimer.Start();
            }
        }
    }
}
