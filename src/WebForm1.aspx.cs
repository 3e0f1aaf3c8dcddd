/*
 * Books a time range on a date taken from three text boxes, and lists the stored bookings in a
 * grid. The confirm button first asks verificaExisteData whether the date already has a booking.
 * Only if it does, it asks verificarExisteHora whether the new hours fall outside a stored range;
 * a clash shows an alert, otherwise insereBanco writes the row and the grid is rebound. Each query
 * opens its own connection from the shared static connection string, and SQL errors are written in
 * full to the status label instead of being thrown.
 */
using System;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;

namespace ServicoDeAgendamento
{
    public partial class WebForm1 : System.Web.UI.Page
    {
        /// <summary>
        /// Read once, when the class is first used, from the application's configured connection
        /// strings, and shared by every request.
        /// </summary>
        private static string connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["teste"].ConnectionString;

        protected void Page_Load(object sender, EventArgs e)
        {

        }


        // Função de exibir mensagem
        public static void ExibirMensagem(string Mensagem)
        {
            // The handler of the current request is the page being rendered, so the alert runs
            // when that response loads; the fixed key "Msg" means a second call in the same
            // request adds no second alert.
            Page Pagina = HttpContext.Current.Handler as Page;

            ScriptManager.RegisterStartupScript(Pagina, Pagina.GetType(), "Msg", "alert('" + Mensagem + "');", true);
        } 


        #region Insere
        public void btConfirmar_Click(object sender, EventArgs e)
        {
            // verificarExisteHora returns true when the hours are free, so the insert is blocked
            // only when the date already has bookings and the hours clash.
            if (verificaExisteData() && !verificarExisteHora())
                ExibirMensagem("Horário indisponível");
            else
                insere();
        }

        public bool insere()
        {
            // The grid is rebound only after a successful insert; on failure it keeps its current
            // rows.
            if (insereBanco(tbHoraInicial.Text, tbHoraFinal.Text, tbData.Text))
            {
                carregaGridAgendamento();                                                   // Carrega grid de Agendamento
                return true;
            }
            else
            {
                ExibirMensagem("Não foi possível inserir");
                return false;
            }

        }

        // Carrega a grid de Agendamento
        private void carregaGridAgendamento()
        {
            // The data source is bound before the grid, so the grid reads the rows again,
            // including the one just inserted.
            SqlDataSource1.DataBind();
            griAgendamentoServico.DataBind();
        }

        public bool insereBanco(string p_horaInicio, string p_horaFinal, string p_data)
        {
            try
            {

                SqlConnection conexao = new SqlConnection(connectionString);
                 
                using (conexao)
                {
                    SqlCommand dadosInserido = conexao.CreateCommand();

                    // Style 103 makes SQL Server read the texts as day/month/year, so the date box
                    // must follow that order.
                    dadosInserido.CommandText = @"INSERT INTO AGENDAMENTO_SERVICO (HORA_INICIAL, HORA_FINAL, DATA) 
                                        VALUES (CONVERT(DATETIME,@horaInicio,103), CONVERT (DATETIME,@horaFinal,103), CONVERT(DATETIME,@data,103))";
                    dadosInserido.Parameters.AddWithValue("@horaInicio", p_horaInicio ?? string.Empty);
                    dadosInserido.Parameters.AddWithValue("@horaFinal", p_horaFinal ?? string.Empty);
                    dadosInserido.Parameters.AddWithValue("@data", p_data ?? string.Empty);

                    conexao.Open();
                    dadosInserido.ExecuteNonQuery();

                    return true;
                }
            }
            catch (SqlException e)
            {
                // Only SqlException is caught; the full exception text replaces the status label
                // and false makes insere show its alert.
                lbStatus.Text = e.ToString(); // Apresenta o erro do banco
                return false;
            }

        }
        #endregion

        #region Verificações

        public bool verificaExisteData()
        {
            try
            {
                SqlConnection conexao = new SqlConnection(connectionString);

                string apresentaData = string.Empty;
                

                using (conexao)
                {
                    SqlCommand cmd = new SqlCommand(@"SELECT DATA FROM AGENDAMENTO_SERVICO WHERE DATA=CONVERT(DATETIME,@data,103);", conexao);
                    cmd.Parameters.AddWithValue("@data", tbData.Text ?? string.Empty);
                    conexao.Open();
                    // ExecuteScalar gives null when no row matches, and Convert.ToString turns
                    // that into an empty string, so a date with no bookings returns false.
                    apresentaData = Convert.ToString(cmd.ExecuteScalar());

                    if (apresentaData != string.Empty)
                        return true;
                    else
                        return false;
                }



            }
            catch (SqlException e)
            {
                lbStatus.Text = e.ToString(); // Apresenta o erro do banco
                // On a database error the date counts as free, so btConfirmar_Click goes straight
                // to the insert.
                return false;
            }
        }

        public bool verificarExisteHora()
        {
            DateTime horaInicial = System.DateTime.Now;
            DateTime horaFinal = System.DateTime.Now;
            // These parse with the server's current culture. Text that will not parse is left to
            // the insert, whose database error is shown.
            DateTime horaInicialInserida, horaFinalInserida;
            if (!DateTime.TryParse(tbHoraInicial.Text, out horaInicialInserida) || !DateTime.TryParse(tbHoraFinal.Text, out horaFinalInserida))
                return true;

            // buscar hora no banco

              try
                 {
                    using (SqlConnection conexao = new SqlConnection(connectionString))
                    {
                    SqlCommand busca = new SqlCommand(@"SELECT HORA_INICIAL, HORA_FINAL FROM AGENDAMENTO_SERVICO WHERE DATA=CONVERT(DATETIME,@data,103);", conexao);
                    busca.Parameters.AddWithValue("@data", tbData.Text ?? string.Empty);
                    conexao.Open();
                    SqlDataReader ler = busca.ExecuteReader();

                   if (ler.HasRows)
                       {
                           // The first row read for that date whose hours cross the new range is
                           // compared, else the last row. With no rows, both values stay at the current time.
                           while (ler.Read())
                              {
                                 horaInicial =  Convert.ToDateTime(ler["hora_inicial"]);
                               horaFinal = Convert.ToDateTime(ler["hora_final"]);
                               // Two ranges cross when each starts before the other ends, for
                               // example new 09:30–10:30 against stored 09:00–10:00.
                               if (horaInicialInserida.TimeOfDay < horaFinal.TimeOfDay && horaFinalInserida.TimeOfDay > horaInicial.TimeOfDay)
                                   break;
                              }
                       }

                    ler.Close();
                    }
              
                  }
             catch (SqlException e)
               {
                    lbStatus.Text = e.ToString(); // Apresenta o erro do banco
                    // On a database error this reports a clash, so the click shows the unavailable
                    // message whenever verificaExisteData also found the date.
                    return false;
               }
 

           // Formatting as "HH:mm" and parsing back drops the date and the seconds, so only hours
           // and minutes are compared.
           TimeSpan t1 =  TimeSpan.Parse(horaInicialInserida.ToString("HH:mm"));
           TimeSpan t2 = TimeSpan.Parse(horaFinalInserida.ToString("HH:mm"));
           TimeSpan t3 =   TimeSpan.Parse(horaInicial.ToString("HH:mm"));
           TimeSpan t4 = TimeSpan.Parse(horaFinal.ToString("HH:mm"));
                                

            // True when the new range starts before the stored start and ends at or before it.
            if((t1<t3) && (t2<=t3))
              return true;

            // True when the new range starts after the stored range ends.
            if ((t1 > t4) && (t2 > t4)) 
              return true;

            // Example: stored 09:00–10:00 and new 10:00–11:00 gives t1 equal to t4 and t2 after
            // t4, so true; new 09:30–10:30 passes none of the three tests and returns false, which
            // blocks the insert.
            if((t1>=t4) && (t2>t4))
                 return true;

            return false;
              


        }

        #endregion


 
    }
}
