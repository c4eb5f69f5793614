"""SMTP server for the mail tests (aiosmtpd): python3 smtp_recorder.py HOST PORT RECORDS.

Accepts any AUTH login and writes each message as one tab-separated line: login, password, MAIL FROM,
RCPT TOs (comma-separated), From header, Subject, body (newlines as \\n). End of input stops it.
"""
import email
import email.policy
import sys

from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult

host, port, records = sys.argv[1], int(sys.argv[2]), sys.argv[3]


class Recorder:
    async def handle_DATA(self, server, session, envelope):
        message = email.message_from_bytes(envelope.content, policy=email.policy.default)
        auth = session.auth_data
        fields = [auth.login.decode() if auth else '', auth.password.decode() if auth else '',
                  envelope.mail_from, ','.join(envelope.rcpt_tos), str(message['From']), str(message['Subject']),
                  message.get_body().get_content().strip().replace('\r\n', '\\n').replace('\n', '\\n')]
        with open(records, 'a', encoding='utf-8') as f:
            f.write('\t'.join(fields) + '\n')
        return '250 OK'


def accept(server, session, envelope, mechanism, auth_data):
    return AuthResult(success=True, auth_data=auth_data)


controller = Controller(Recorder(), hostname=host, port=port, authenticator=accept, auth_require_tls=False)
controller.start()
print('listening', flush=True)
sys.stdin.read()
controller.stop()
