/*
 * Keeps a local SQLite database in step with a server API, either by downloading and unpacking a
 * full snapshot or by exchanging incremental change sets serialized as XML DataSets.
 * IncrementalSync checks and sets the static IsSyncing flag so that overlapping calls either give
 * up or wait. A device timer can call IncrementalSync repeatedly until StopAutoSync clears the
 * flag the timer callback returns. Outgoing changes are first written to a file named after
 * Config.CurrentSyncUid, so an interrupted run resends the same payload. Server id remaps and
 * returned rows are then installed with triggers disabled, inside an exclusive transaction except
 * in mandatory mode.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using DraroVio.Dados.SQLite;
using OblaTra.Common;

namespace OblaTra.Client.Mobile
{
	public class Sync
	{
		/// <summary>
		/// Set once IncrementalSync gets past its entry checks and reset in its finally block; a
		/// second call that finds it set returns false, or polls every 100 ms when
		/// autoSyncMandatory is true.
		/// </summary>
		public static bool IsSyncing { get; set; }

		/// <summary>
		/// Returned by the timer callback; Device.StartTimer keeps firing only while the callback
		/// returns true, so StopAutoSync ends the timer at its next tick.
		/// </summary>
		private static bool autoSyncStarted;

		public static void StartAutoSync(AuthInfo authInfo, string xsdPath, string syncPath, string imageCachePath = null)
		{
			// Uses a one-minute interval and a null system name, so the sv-system header is sent
			// with a null value.
			StartAutoSync(TimeSpan.FromMinutes(1), authInfo, xsdPath, syncPath, null, imageCachePath);
		}

		public static void StartAutoSync(TimeSpan interval, AuthInfo authInfo, string xsdPath, string syncPath, string systemName, string imageCachePath = null)
		{
			autoSyncStarted = true;

			Device.StartTimer(interval, new Func<bool>(() =>
			{
				// The sync runs on the thread pool and the callback returns immediately;
				// exceptions are swallowed, and a tick that overlaps a running sync returns false
				// on the IsSyncing check.
				Task.Run(async () =>
				{
					try
					{
						await IncrementalSync(authInfo, xsdPath, syncPath, imageCachePath, systemName);
					}
					catch { }
				});

				return autoSyncStarted;
			}));
		}

		public static void StopAutoSync()
		{
			autoSyncStarted = false;
		}

		public static async Task<bool> FullSync(AuthInfo authInfo, string syncFilePath, string xsdPath, string imageCachePath, string sgdbPath, Xamarin.Forms.Label lblStatus = null)
		{
			int syncId = await startSync(SyncType.Full, authInfo.Token);

			if (File.Exists(syncFilePath))
			{
				File.Delete(syncFilePath);
			}

			if (File.Exists(xsdPath))
			{
				File.Delete(xsdPath);
			}

			if (lblStatus != null)
			{
				lblStatus.Text = "Buscando seus dados.";
			}

			// Clearing the uid makes the next incremental sync generate a fresh one instead of
			// reusing a pending change file's name.
			Config.CurrentSyncUid = null;

			// Server time is read before the download but stored in Config only at the end, so a
			// failure in any later step leaves the previous value in place.
			var horaServidor = await getServerDateTime(authInfo.Token);

			using (var client = new YsHttpClient(Config.UrlBaseApi, authInfo.Token, 12000))
			{
				string url = $"api/sync/{syncId}/full";

				client.DefaultRequestHeaders.TryAddWithoutValidation("sv-sgdb", SGDBType.SQLite.ToString());

				var byteArray = await client.GetByteArrayAsync(url);

				File.WriteAllBytes(syncFilePath, byteArray);

				if (lblStatus != null)
				{
					lblStatus.Text = "Instalando seus dados.";
				}

				await Task.Run(() =>
				{
					// The downloaded archive is saved to syncFilePath first, then decompressed
					// into sgdbPath on a background task.
					new LZ4Fast().DecompressToDirectory(syncFilePath, sgdbPath);
				});

			}

			if (lblStatus != null)
			{
				lblStatus.Text = "Configurando...";
			}

			await OblaTra.Client.Mobile.IncrementalSync.ClearSyncData(authInfo, xsdPath);

			// finishSync is async void and is not awaited; it keeps running in the background, and
			// any failure it hits is ignored.
			finishSync(syncId, authInfo.Token);

			if (lblStatus != null)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					lblStatus.Text = "Buscando suas imagens.";
				});
			}

			if (imageCachePath != null)
			{
				await ImageCache.ClearImageCache(imageCachePath);
				ImageCache.CacheImages(imageCachePath);
			}

			Config.LastServerSyncDateTime = horaServidor;

			if (lblStatus != null)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					lblStatus.Text = "Finalizado.";
				});
			}

			return true;
		}

		/// <summary>
		/// Returns false without syncing when another sync is running (unless autoSyncMandatory,
		/// which waits), when there is no internet access, or when authInfo is null. Returns true
		/// after a completed run; exceptions propagate after the finally block has cleaned up.
		/// </summary>
		public static async Task<bool> IncrementalSync(AuthInfo authInfo, string xsdPath, string syncPath, string imageCachePath, string systemName, Xamarin.Forms.Label label = null, bool autoSyncMandatory = false, Data dadosSincronia = null)
		{
			while (true)
			{
				if (!IsSyncing)
					break;

				if (!autoSyncMandatory)
					return false;
				else
					await Task.Delay(100);
			}

			if (Connectivity.NetworkAccess != NetworkAccess.Internet)
				return false;

			if (authInfo == null)
				return false;

			IsSyncing = true;

			DataSet dsSchema = new DataSet();
			DataSet dadosSincronizacao = new DataSet();

			if (dadosSincronia == null)
			{
				dadosSincronia = new DraroVio.Dados.SQLite.Data();
			}

			// Replaced by the server's sv-last-server-sync header value, and written back to
			// Config only after the install succeeds.
			DateTime? lastServerSync = Config.LastServerSyncDateTime;

			try
			{

				if (label != null)
				{
					label.Text = "Iniciando.";
				}

				dsSchema.ReadXmlSchema(xsdPath);

				// The uid survives failed runs and is cleared only after a successful one, so a
				// retry finds the same change file.
				if (Config.CurrentSyncUid == null)
				{
					Config.CurrentSyncUid = OblaTra.Common.Util.GenerateUniqueId(authInfo.Token);
				}

				bool hasContent = false;
				string xmlContent = null;

				if (label != null)
				{
					label.Text = "Preparando seus dados.";
				}

				var nomeArquivoXmlSincronia = $"{syncPath}/{Config.CurrentSyncUid}.xml";
				// Cut-off time for collecting and clearing local changes. For a resumed file it is
				// reloaded from the file's write time, which is set to the original cut-off at
				// save: a first try at 10:00 saves a file stamped 10:00, and a retry at 10:05
				// still uses 10:00.
				var dataHoraSincroniaParcial = DateTime.Now;

				// Mandatory mode refuses to run over a pending, unfinished change file.
				if (autoSyncMandatory && File.Exists(nomeArquivoXmlSincronia))
				{
					throw new AutoSyncMandatoryException("Não foi possível Sincronizar com o servidor. Há uma sincronia não completada.");
				}

				if (File.Exists(nomeArquivoXmlSincronia))
				{
					dadosSincronizacao.ReadXml(nomeArquivoXmlSincronia, XmlReadMode.ReadSchema);
					dataHoraSincroniaParcial = File.GetLastWriteTime(nomeArquivoXmlSincronia);
				}
				else
				{
					dadosSincronizacao = await OblaTra.Client.Mobile.IncrementalSync.GetIncrementalDataSet(dsSchema, dadosSincronia, authInfo, dataHoraSincroniaParcial);
				}

				// Skips saving when there are no changes or when the file was just read back, so a
				// resumed payload is never overwritten.
				if (dadosSincronizacao != null && !File.Exists(nomeArquivoXmlSincronia))
				{
					dadosSincronizacao.WriteXml(nomeArquivoXmlSincronia, XmlWriteMode.WriteSchema);
					File.SetLastWriteTime(nomeArquivoXmlSincronia, dataHoraSincroniaParcial);
				}

				if (label != null)
				{
					label.Text = "Enviando seus dados...";
				}

				int syncId;

				using (YsHttpClient wb = new YsHttpClient(Config.UrlBaseApi, authInfo.Token, 45000))
				{
					// Requires Config.LastServerSyncDateTime to be set, because .Value throws when
					// it is null.
					wb.DefaultRequestHeaders.TryAddWithoutValidation("sv-last-server-sync", Config.LastServerSyncDateTime.Value.ToString("o"));
					wb.DefaultRequestHeaders.TryAddWithoutValidation("sv-sync-uid", Config.CurrentSyncUid);
					wb.DefaultRequestHeaders.TryAddWithoutValidation("sv-sgdb", SGDBType.SQLite.ToString());
					wb.DefaultRequestHeaders.TryAddWithoutValidation("sv-system", systemName);

					var dadosXmlString = new StringBuilder();

					if (dadosSincronizacao != null)
					{
						using (var sw = new StringWriter(dadosXmlString))
						{
							dadosSincronizacao.WriteXml(sw, XmlWriteMode.WriteSchema);
						}

						wb.DefaultRequestHeaders.TryAddWithoutValidation("sv-has-content", "true");
					}
					else
					{
						wb.DefaultRequestHeaders.TryAddWithoutValidation("sv-has-content", "false");
					}

					string url = "api/sync/incremental";
					// When there are no changes the body is an empty string and sv-has-content is
					// "false".
					var content = new StringContent(dadosXmlString.ToString(), Encoding.UTF8, "text/xml");

					var response = await wb.PostAsync(url, content);

					// sv-last-server-sync, sv-sync-id, sv-user-test and sv-payment-expiration must
					// be present in the response, or GetValues throws; sv-has-content is optional
					// and defaults to false.
					lastServerSync = Convert.ToDateTime(response.Headers.GetValues("sv-last-server-sync").First());

					if (response.Headers.Contains("sv-has-content"))
					{
						hasContent = Convert.ToBoolean(response.Headers.GetValues("sv-has-content").First());
					}

					syncId = Convert.ToInt32(response.Headers.GetValues("sv-sync-id").First());
					authInfo.Test = Convert.ToBoolean(response.Headers.GetValues("sv-user-test").First());
					authInfo.ExpirationDate = Convert.ToDateTime(response.Headers.GetValues("sv-payment-expiration").First());

					DraroVio.Reg.AuthInfo = authInfo;

					if (hasContent)
					{
						xmlContent = await response.Content.ReadAsStringAsync();
					}
				}

				// Runs after the upload succeeds and before the server's response is installed,
				// using the same cut-off time that collected the changes.
				await OblaTra.Client.Mobile.IncrementalSync.ClearSyncData(dadosSincronizacao, dsSchema, dataHoraSincroniaParcial, true);

				if (hasContent)
				{
					using (DataSet dsResultado = new DataSet())
					{
						DataTable tabIdsDiferentes = null;

						using (var sr = new StringReader(xmlContent))
						{

							dsResultado.ReadXml(sr, XmlReadMode.ReadSchema);
						}

						if (dsResultado.Tables.Contains("diferencaIds"))
						{
							tabIdsDiferentes = dsResultado.Tables["diferencaIds"];
							// The id-remap table is taken out so that InstallIncrementalData
							// receives only data tables; updateIdsDiff applies it first.
							dsResultado.Tables.Remove(tabIdsDiferentes);
						}

						if (label != null)
						{
							label.Text = "Instalando seus dados...";
						}

						try
						{
							// Triggers stay disabled for the remap and the install. On failure the
							// transaction is rolled back (when one was opened), triggers are
							// re-enabled, and the exception is rethrown.
							await OblaTra.Client.Mobile.IncrementalSync.DisableTriggers(dadosSincronia);

							if (!autoSyncMandatory)
								await dadosSincronia.BeginExclusiveTransaction();

							updateIdsDiff(tabIdsDiferentes, dadosSincronia, dsSchema);

							if (dsResultado.Tables.Count > 0)
							{
								await OblaTra.Client.Mobile.IncrementalSync.InstallIncrementalData(dsResultado, dsSchema, dadosSincronia, authInfo);
							}

							if (!autoSyncMandatory)
								await dadosSincronia.CommitExclusiveTransaction();

							await OblaTra.Client.Mobile.IncrementalSync.EnableTriggers(dadosSincronia);
						}
						catch
						{
							if (!autoSyncMandatory)
								await dadosSincronia.RollbackExclusiveTransaction();

							await OblaTra.Client.Mobile.IncrementalSync.EnableTriggers(dadosSincronia);

							throw;
						}
					}
				}

				// This point is reached only after the install succeeded; an earlier failure
				// leaves the uid, the change file and the old server time in place for the next
				// run.
				finishSync(syncId, authInfo.Token);

				Config.LastServerSyncDateTime = lastServerSync;

				if (label != null)
				{
					label.Text = "Buscando suas imagens.";
				}

				// The sent XML goes with its uid: uids change only once a second, so a later sync
				// in the same second would otherwise resend it in place of the new changes.
				File.Delete(nomeArquivoXmlSincronia);
				Config.CurrentSyncUid = null;

				if (imageCachePath != null)
				{
					ImageCache.CacheImages(imageCachePath);
				}

				if (label != null)
				{
					label.Text = "Finalizado.";
				}

				return true;
			}
			finally
			{
				if (dadosSincronizacao != null)
					dadosSincronizacao.Dispose();

				dsSchema.Dispose();

				// Disposal depends on autoSyncMandatory rather than on who created the Data, so a
				// caller-supplied instance is disposed in normal mode.
				if (!autoSyncMandatory)
					dadosSincronia.Dispose();

				IsSyncing = false;
			}
		}

		/// <summary>
		/// Builds the change set with the current time as cut-off and reports whether it came back
		/// non-null; no network call is made.
		/// </summary>
		public static async Task<bool> IsThereDataToSync(AuthInfo authInfo, string xsdPath)
		{
			if (authInfo == null)
				return false;

			using (var dadosSincronia = new DraroVio.Dados.SQLite.Data())
			{
				DataSet dsSchema = new DataSet();
				DataSet dadosSincronizacao = new DataSet();

				try
				{
					dsSchema.ReadXmlSchema(xsdPath);
					dadosSincronizacao = await OblaTra.Client.Mobile.IncrementalSync.GetIncrementalDataSet(dsSchema, dadosSincronia, authInfo, DateTime.Now);

					if (dadosSincronizacao == null)
						return false;

					return true;
				}
				finally
				{
					if (dadosSincronizacao != null)
						dadosSincronizacao.Dispose();

					if (dsSchema != null)
						dsSchema.Dispose();
				}
			}
		}

		/// <summary>
		/// Rewrites local ids to the server-assigned ones in two passes, in the key column and in
		/// child columns. Pass one moves idAntigo to idNovo+1000000 and pass two moves that to
		/// idNovo, so a new id equal to another row's still-unmapped old id never clashes. Example:
		/// 5→6 and 6→7 become 1000006 and 1000007, then 6 and 7. Rows are ordered descending by the
		/// text "tabela_idAntigo", a string comparison. Every updated row gets ys_auto_save=TRUE.
		/// </summary>
		private static void updateIdsDiff(DataTable tabDiffIds, Data data, DataSet dsSchema)
		{
			if (tabDiffIds != null)
			{
				foreach (var linha in tabDiffIds.AsEnumerable().OrderByDescending(x => $"{x["tabela"]}_{x["idAntigo"]}"))
				{
					var idNovo = Convert.ToInt32(linha["idNovo"]) + 1000000;
					var chave = getSchemaColumn(dsSchema, linha["tabela"], linha["chavePrimaria"]);
					data.Sql = $"UPDATE {chave.Table.TableName} SET {chave.ColumnName}=@idNovo,ys_auto_save=TRUE WHERE {chave.ColumnName}=@idAntigo";
					data.AddParameter("@idNovo", idNovo);
					data.AddParameter("@idAntigo", linha["idAntigo"]);

					data.ExecuteQuery();

					foreach (DataRelation dr in dsSchema.Relations)
					{

						// Relations match on parent column name alone, from any table, and only
						// each relation's first child column is updated.
						if (dr.ParentColumns.Cast<DataColumn>().Where(pc => pc.ColumnName == linha["chavePrimaria"].ToString()).Count() > 0)
						{
							var tabelaFilha = dr.ChildTable.TableName;
							var colunaFilha = dr.ChildColumns[0].ColumnName;

							data.Sql = $"UPDATE {tabelaFilha} SET {colunaFilha}=@idNovo,ys_auto_save=TRUE WHERE {colunaFilha}=@idAntigo";
							data.AddParameter("@idNovo", idNovo);
							data.AddParameter("@idAntigo", linha["idAntigo"]);
							data.ExecuteQuery();
						}
					}
				}

				foreach (var linha in tabDiffIds.AsEnumerable().OrderByDescending(x => $"{x["tabela"]}_{x["idAntigo"]}"))
				{
					// Here idAntigo holds the temporary offset id written by the first pass.
					var idAntigo = Convert.ToInt32(linha["idNovo"]) + 1000000;
					var chave = getSchemaColumn(dsSchema, linha["tabela"], linha["chavePrimaria"]);
					data.Sql = $"UPDATE {chave.Table.TableName} SET {chave.ColumnName}=@idNovo,ys_auto_save=TRUE WHERE {chave.ColumnName}=@idAntigo";
					data.AddParameter("@idNovo", linha["idNovo"]);
					data.AddParameter("@idAntigo", idAntigo);
					data.ExecuteQuery();

					foreach (DataRelation dr in dsSchema.Relations)
					{

						if (dr.ParentColumns.Cast<DataColumn>().Where(pc => pc.ColumnName == linha["chavePrimaria"].ToString()).Count() > 0)
						{
							var tabelaFilha = dr.ChildTable.TableName;
							var colunaFilha = dr.ChildColumns[0].ColumnName;

							data.Sql = $"UPDATE {tabelaFilha} SET {colunaFilha}=@idNovo,ys_auto_save=TRUE WHERE {colunaFilha}=@idAntigo";
							data.AddParameter("@idNovo", linha["idNovo"]);
							data.AddParameter("@idAntigo", idAntigo);
							data.ExecuteQuery();
						}
					}
				}
			}
		}

		/// <summary>
		/// Table and column names used in the SQL above come only from this schema lookup, which
		/// throws when either name is unknown.
		/// </summary>
		private static DataColumn getSchemaColumn(DataSet dsSchema, object tabela, object coluna)
		{
			var table = dsSchema.Tables[Convert.ToString(tabela)];
			var column = table?.Columns[Convert.ToString(coluna)];

			if (column == null)
				throw new InvalidOperationException($"Tabela ou coluna desconhecida: {tabela}.{coluna}");

			return column;
		}

		private static async Task<int> startSync(SyncType sgdbType, string token)
		{
			// The enum name goes into the path, for example "Full" for SyncType.Full; the JSON
			// response must contain syncId.
			string url = $"api/sync/{sgdbType.ToString()}/init";

			using (var client = new YsHttpClient(Config.UrlBaseApi, token))
			{
				var json = await client.GetAsync(url);
				return json["syncId"].ToObject<int>();
			}
		}

		/// <summary>
		/// Being async void, callers cannot await it, and every exception inside it is swallowed.
		/// </summary>
		private static async void finishSync(int syncId, string token)
		{
			string url = $"api/sync/{syncId}/finish";

			try
			{
				using (var client = new YsHttpClient(Config.UrlBaseApi, token))
				{
					await client.GetAsync(url);
				}
			}
			catch { }
		}

		private static async Task<DateTime> getServerDateTime(string token)
		{
			string url = $"api/sync/datetime";

			using (var client = new YsHttpClient(Config.UrlBaseApi, token))
			{
				var json = await client.GetAsync(url);
				// The JSON response must contain a dateTime field that converts to DateTime.
				return json["dateTime"].ToObject<DateTime>();
			}
		}
	}
}
