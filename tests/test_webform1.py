# Tests of the booking page over HTTP: start.sh starts the SQL Server stand-in, the page and nginx.
import os, re, signal, subprocess, time, urllib.parse, urllib.request
import pytest

URL = 'http://127.0.0.1:8080/WebForm1.aspx'
START = os.path.join(os.path.dirname(__file__), '..', 'start.sh')


@pytest.fixture(scope='module', autouse=True)
def page():
    process = subprocess.Popen([START], start_new_session=True, env=dict(os.environ, LC_ALL='C.UTF-8'))
    try:
        for _ in range(60):
            try:
                get()
                break
            except OSError:
                time.sleep(1)
        yield
    finally:
        os.killpg(process.pid, signal.SIGTERM)
        process.wait()


def get():
    return urllib.request.urlopen(URL, timeout=120).read().decode()


def post(data, hora_inicial, hora_final):
    fields = dict(re.findall(r'<input type="hidden" name="(\w+)" id="\w+" value="([^"]*)"', get()))
    fields.update(tbData=data, tbHoraInicial=hora_inicial, tbHoraFinal=hora_final, btConfirmar='Confirmar')
    return urllib.request.urlopen(URL, urllib.parse.urlencode(fields).encode(), timeout=120).read().decode()


def row(day, hora_inicial, hora_final):
    """The grid's row of a booking, as the server's invariant culture writes it."""
    return f'<td>{day} 00:00:00</td><td>01/01/1900 {hora_inicial}:00</td><td>01/01/1900 {hora_final}:00</td>'


def test_booking_is_stored_and_listed():
    assert row('12/25/2026', '14:00', '15:00') in post('25/12/2026', '14:00', '15:00')
    assert row('12/25/2026', '14:00', '15:00') in get()


def test_failed_insert_shows_the_database_error():
    rows = get().count('</tr>')
    answer = post('31/02/2026', '14:00', '15:00')
    assert get().count('</tr>') == rows
    status = re.search(r'<span id="lbStatus">(.*?)</span>', answer, re.S).group(1)
    assert 'SqlException' in status
    assert 'Conversion failed when converting date and/or time from character string.' in status
    assert "alert('Não foi possível inserir')" in answer


def test_hours_that_clash_with_a_booking_on_that_date_are_refused():
    assert row('01/10/2027', '14:00', '15:00') in post('10/01/2027', '14:00', '15:00')
    answer = post('10/01/2027', '14:30', '14:45')
    assert "alert('Horário indisponível')" in answer
    assert row('01/10/2027', '14:30', '14:45') not in answer and row('01/10/2027', '14:30', '14:45') not in get()
    assert row('01/10/2027', '15:30', '16:00') in post('10/01/2027', '15:30', '16:00')
    assert "alert('Horário indisponível')" in post('10/01/2027', '13:00', '16:00')  # encloses 14:00-15:00
    assert "alert('Horário indisponível')" in post('10/01/2027', '14:15', '14:45')  # clashes with a booking read before the last
    assert row('01/10/2027', '12:00', '14:00') in post('10/01/2027', '12:00', '14:00')
    assert "alert('Não foi possível inserir')" in post('10/01/2027', 'abc', '15:00')
