namespace ValdeRix.ViewModels {
	//	Representa uma categoria de recursos.
	[System.Serializable]
	public class Category : ResourceBase {
		private string m_CategoryName;

		public Category(ResourceBase _parent, bool lazyLoadChildren) : base(_parent, lazyLoadChildren) {
		}

		//
		//		Propriedades da classe
		//

		public string CategoryName {
			get { return m_CategoryName; }

			set {
				if(m_CategoryName != value) {
					m_CategoryName = value;
					OnPropertyChanged("CategoryName");
				}
			}
		}

		//
		//		Métodos da classe
		//

		//	Salva as alterações na categoria no banco de dados.
		public override void Save(bool OnClosing = false) {
			string strCmd = "";
			System.Data.OleDb.OleDbTransaction transaction = null;
			System.Data.OleDb.OleDbCommand cmd;
			System.Data.OleDb.OleDbDataReader reader;

			// A category that is both new and deleted matches none of the branches, so it never
			// reaches the database. A deleted category skips validation.
			if(IsNew && !IsDeleted) {		//	inclusão de nova categoria?
				if(!this.IsValid)			//	antes de tudo, verifica se nova categoria é válida...
					throw new LocalHandledException("Dados inválidos para salvamento da categoria.");

				strCmd = "Insert Into ResourceCategory (Category, [Key]) Values(@Category, @Key)";

				App.ResConnection.Open();

				transaction = App.ResConnection.BeginTransaction();		//	inicia nova transação

				cmd = new System.Data.OleDb.OleDbCommand(strCmd, App.ResConnection);
				cmd.Transaction = transaction;
				cmd.CommandType = System.Data.CommandType.Text;
				cmd.Parameters.AddWithValue("@Category", this.CategoryName);
				cmd.Parameters.AddWithValue("@Key", this.Key);

				try {
					if(cmd.ExecuteNonQuery() == 0)
						throw new LocalHandledException("Falha na inclusão de nova categoria.");

					// The new Id is found by Key inside the same transaction, so the uncommitted
					// row is visible. If several rows share the Key, the first one returned is
					// used.
					strCmd = "Select Id From ResourceCategory Where [Key]=@Key";
					cmd.CommandText = strCmd;
					cmd.Parameters.Clear();
					cmd.Parameters.AddWithValue("@Key", this.Key);

					reader = cmd.ExecuteReader();

					if(!reader.Read()) {
						reader.Close();
						throw new LocalHandledException("Falha na inclusão de nova categoria.");
					}
					Id = reader.GetInt32(0);

					transaction.Commit();

					App.ResConnection.Close();

					MarkNew(false);
					MarkDirty(false);
				}
				catch(System.Exception ex) {
					Util.ThrowProcError(ex, System.Reflection.MethodInfo.GetCurrentMethod());
				}
				finally {
					// The connection is still open here only if the try block stopped early: the
					// success path closes it after Commit. So Rollback runs only on failure, and
					// the insert is undone.
					if(App.ResConnection.State == System.Data.ConnectionState.Open) {
						if(transaction != null)
							transaction.Rollback();				//	garante que qq operações dentro do try serão desfeitas por este rollback

						App.ResConnection.Close();
						// After a failed insert, the Id read inside the rolled-back transaction is
						// cleared so it does not point at a row that no longer exists.
						if(IsNew)
							Id = 0;
					}
				}	//	//	fim do try/catch
			}	//	fim da inclusão

			else if(IsDirty && !IsDeleted) {			//	edição de categoria?
				if(!this.IsValid)			//	antes de tudo, verifica se categoria é válida...
					throw new LocalHandledException("Dados inválidos para salvamento da categoria: " + CategoryName);

				// This update runs without a transaction. Zero affected rows is treated as a
				// failure.
				strCmd = "UPDATE ResourceCategory Set Category=@Category, [Key]=@Key WHERE Id="
						+ Id.ToString();

				App.ResConnection.Open();

				cmd = new System.Data.OleDb.OleDbCommand(strCmd, App.ResConnection);
				cmd.CommandType = System.Data.CommandType.Text;
				// OLE DB binds parameters by position, not by name, so the order of these two
				// calls must match the order of the placeholders in the UPDATE text.
				cmd.Parameters.AddWithValue("@CategoryId", this.CategoryName);
				cmd.Parameters.AddWithValue("@Key", this.Key);

				try {
					if(cmd.ExecuteNonQuery() == 0)
						throw new LocalHandledException("Falha na atualização da categoria: " + CategoryName);

					App.ResConnection.Close();
					MarkDirty(false);		//	volta a marcar como clean

				}
				catch(System.Exception ex) {
					Util.ThrowProcError(ex, System.Reflection.MethodInfo.GetCurrentMethod());
				}
				finally {
					if(App.ResConnection.State == System.Data.ConnectionState.Open) {
						App.ResConnection.Close();
					}
				}				//	//	fim do try/catch
			}	//	fim da edição

			else if(IsDeleted && !IsNew) {		//	exclusão de categoria?
				strCmd = "Delete * FROM ResourceCategory WHERE Id=" + Id.ToString();

				App.ResConnection.Open();

				cmd = new System.Data.OleDb.OleDbCommand(strCmd, App.ResConnection);
				cmd.CommandType = System.Data.CommandType.Text;

				try {
					if(cmd.ExecuteNonQuery() == 0) {			//	não apagou nenhum registro?
					   // No Access, "Zero records affected" retorna 0 mesmo quando consegue apagar algum registro (Est. pq...?). 
					   // Assim, apenas faz uma consulta para garantir que registro foi realmente apagado.

						cmd.CommandText = "Select * From ResourceCategory WHERE Id=" + Id.ToString();

						reader = cmd.ExecuteReader();

						if(reader.Read()) {		//	se a consulta retornar resultado, indica ainda há registro no banco...
							reader.Close();
							throw new LocalHandledException("Falha na exclusão da categoria: " + CategoryName);
						}
						reader.Close();
					}

					App.ResConnection.Close();
					MarkDirty(false);		//	volta a marcar como clean
				}
				catch(System.Exception ex) {
					Util.ThrowProcError(ex, System.Reflection.MethodInfo.GetCurrentMethod());
				}
				finally {
					if(App.ResConnection.State == System.Data.ConnectionState.Open) {
						App.ResConnection.Close();
					}
				}				//	//	fim do try/catch
			}	//	fim da exclusão
		}	//	//	fim do método Save


		protected override System.Collections.Generic.List<Rule> CreateRules() {
			//	faz override do método base, para implementar nossas próprias regras de validação
			System.Collections.Generic.List<Rule> rules = base.CreateRules();
			// Rejects only null or empty names. A name made only of spaces passes.
			rules.Add(new SimpleRule("CategoryName", "Nome da categoria não pode ser nulo.",
										new SimpleRuleDelegate(delegate() { return (CategoryName != null) && (CategoryName.Length > 0); })));

			return rules;
		}

		// Preenche os filhos da classe, isto é, carrega os recursos da categoria
		protected override void LoadChildren() {
			string crit;
			System.Data.OleDb.OleDbDataReader reader;

			// The children's resource type comes from the parent's Type, and the reader's column
			// order (Data, then Id) is what the indexes 0 and 1 below rely on.
			crit = "Select Data, Id From Resources Where CategoryId=" + Id.ToString() +
					" And Type=" + (int)Parent.Type
					+ " Order By Title";

			try {
				using(new WpfHourGlass()) {		//	pedindo o Ampulheta...:)

					App.ResConnection.Open();

					reader = Util.GetResDataReader(crit, null);

					System.Collections.ObjectModel.ObservableCollection<ResourceBase> children =
						(System.Collections.ObjectModel.ObservableCollection<ResourceBase>)Children.SourceCollection;

					while(reader.Read()) {
						// There is no default case, so a row whose Parent.Type has no case here is
						// skipped.
						switch(Parent.Type) {
							case ResourceType.Text:
								TextResource tr = Util.DesserializeObject<TextResource>(reader, 0);
								tr.Id = reader.GetInt32(1);
								// Loaded resources are marked as stored and unchanged, so a later
								// Save does not insert them again.
								tr.MarkNew(false);
								tr.MarkDirty(false);
								tr.Parent = this;
								children.Add(tr);
								break;

							case ResourceType.Sound:
								SoundResource sr = Util.DesserializeObject<SoundResource>(reader, 0);
								sr.Id = reader.GetInt32(1);
								sr.MarkNew(false);
								sr.MarkDirty(false);
								sr.Parent = this;
								children.Add(sr);
								break;

							case ResourceType.Image:
								ImageResource ir = Util.DesserializeObject<ImageResource>(reader, 0);
								ir.Id = reader.GetInt32(1);
								ir.MarkNew(false);
								ir.MarkDirty(false);
								ir.Parent = this;
								children.Add(ir);
								break;

							case ResourceType.Composition:
								CompositeResource cr = Util.DesserializeObject<CompositeResource>(reader, 0);
								cr.Id = reader.GetInt32(1);
								cr.MarkNew(false);
								cr.MarkDirty(false);
								cr.Parent = this;
								children.Add(cr);
								break;

							case ResourceType.MessageList:
								MessageListResource mr = Util.DesserializeObject<MessageListResource>(reader, 0);
								mr.Id = reader.GetInt32(1);
								mr.MarkNew(false);
								mr.MarkDirty(false);
								mr.Parent = this;
								children.Add(mr);
								break;
						}		//	//	fim do switch
					}			//	//	fim do while
				}
			}
			catch(System.Exception ex) {
				Util.ThrowProcError(ex, System.Reflection.MethodInfo.GetCurrentMethod());
			}
			finally {
				if(App.ResConnection.State == System.Data.ConnectionState.Open)
					App.ResConnection.Close();
			}				//	//	fim do try/catch/finally
		}	//	//	fim do método LoadChildren
	}	//	//	fim da classe Category
}
